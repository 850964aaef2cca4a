/*
 * Holds four public, mutable float edge offsets; a default Insets has all four set to zero.
 */
namespace Evrerel
{
  public struct Insets
  {
    public float left;
    public float right;
    public float top;
    public float bottom;
  }
}
