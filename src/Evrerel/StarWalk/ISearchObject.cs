/*
 * A searchable object: tag, title, comment, icon texture, and a list of strings to match against.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Evrerel.StarWalk
{
  public interface ISearchObject 
  {
      string tag { get; }
      string Title { get; }
      string Comment { get; }
      IList<string> Search { get; }
      Texture Icon { get; }
  }
}
