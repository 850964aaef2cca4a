/*
 * Holds one app entry for display: its id, title, icon, open parameter and an install flag.
 */
using UnityEngine;
namespace Evrerel
{
    public class AppItem
    {
        public string id;
        public string icon;
        public string title;
        public string openParameter;
        public bool isInstalled;

        public AppItem(string _id, string _title, string _icon, string _openParameter)
        {
            id = _id;
            title = _title;
            icon = _icon;
            openParameter = _openParameter;
            // The install state is not checked here and always starts false.
            isInstalled = false;
        }
    }
}
