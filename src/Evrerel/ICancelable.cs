/*
 * Declares a cancellation contract made of a Cancel call and a readable IsCanceled flag.
 */
namespace Evrerel
{
  public interface ICancelable
  {
    bool IsCanceled { get; }

    void Cancel();
  }
}
