/*
 * Declares two JSON text output modes, with Compact as the default value 0.
 */
namespace SimpleJSON
{
  public enum JSONTextMode
  {
    Compact,
    Indent,
  }
}
