using System;
using System.Linq;
using Android.App;
using Android.Content;

namespace FW_Android.Klasy
{
    /// <summary>
    /// Questions about objects and components asked by their type.
    /// </summary>
    public static class ObjectTypeHelper
    {
        /// <summary>
        /// True while a service of the given class is started and not yet stopped.
        /// </summary>
        public static bool IsServiceRunning(Context context, Type serviceType)
        {
            ActivityManager manager = (ActivityManager)context.GetSystemService(Context.ActivityService);
            string className = Java.Lang.Class.FromType(serviceType).Name;
            return manager.GetRunningServices(int.MaxValue).Any(s => s.Service.ClassName == className);
        }
    }
}
