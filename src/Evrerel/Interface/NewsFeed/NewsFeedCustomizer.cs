using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Evrerel;
using Evrerel.Interface;
using IList = System.Collections.IList;

namespace Evrerel.Interface.NewsFeed
{
  public interface NewsFeedCustomizer
  {
    void SetLinks(Evrerel.Service.NewsFeed.NewsFeedItem news, Button[] buttons, GameObject[] iconPrefabs);
    string FormatCopyright(Evrerel.Service.NewsFeed.NewsFeedItem news);
  }
}
