/*
 * States of a store action button; Undefined is 0, the default value.
 */
using UnityEngine;

namespace Evrerel.Interface 
{
  public enum StoreActionButtonState
  {
      Undefined,
      Buy,
      Wait,
      Download,
      Pause,
      Open
  }
}
