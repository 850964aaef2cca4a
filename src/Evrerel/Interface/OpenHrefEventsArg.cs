/*
 * Event data that carries one link target string, set once at construction.
 */
using System;

namespace Evrerel.Interface
{
    public class OpenHrefEventsArg : EventArgs
    {
        public OpenHrefEventsArg(string href)
        {
            Href = href;
        }

        public string Href { get; private set; }
    }
}
