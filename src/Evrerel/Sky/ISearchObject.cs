using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using Evrerel.MathLib;
using Evrerel.LocationService;
using Evrerel.Sky;

namespace Evrerel.Sky
{
  /// <summary>
  /// Contract for objects that can be found by search and listed with a title, comment and icon.
  /// </summary>
  public interface ISearchObject
  {
    string tag { get; } //!< Unique identifier of the object
    string Title { get; } //!< Object name
    string Comment { get; } //!< Brief object description
    IList<string> Search { get; } //!< Other names of the object or words to find it
    Texture Icon { get; }
  }
}
