using System;
using System.Reflection;
using Evrerel.Service.Apps;

namespace Evrerel.Tests.Services
{
    /// <summary>
    /// A fresh world (server, folders, engine, the Sky scene on demand) with what the services keep
    /// for the whole process read afresh: the external files folder, the version check and the
    /// device's package list.
    /// </summary>
    public class ServicesFixture : Interface.InterfaceFixture
    {
        public ServicesFixture()
        {
            Reset(typeof(Utils), "persistentDataPathAndroid", string.Empty);
            Reset(typeof(AppInfo), "installedItems", null);
            Reset(typeof(Versions), "isNewVersionLaunch", null);
        }

        protected static void Reset(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }
    }
}
