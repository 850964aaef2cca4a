/*
 * Declares a search source that is started with a text and stopped explicitly, and that delivers
 * results through Found as SearchItem sequences.
 */
using System;
using System.Collections.Generic;

namespace Evrerel.Interface
{
  public interface IExternalSearchSource
  {
    bool IsSearching { get; }

    void StartSearching(string searchText);
    void StopSearching();

    event Action<IEnumerable<SearchItem>> Found;
  }
}
