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

        /// <summary>
        /// Lists hand their rows out as Java objects; a .NET row comes wrapped in one that holds it
        /// as Instance. The .NET object a list row wraps, or null when it wraps none of type T.
        /// </summary>
        public static T Cast<T>(this Java.Lang.Object obj) where T : class
        {
            var propertyInfo = obj.GetType().GetProperty("Instance");
            return propertyInfo == null ? null : propertyInfo.GetValue(obj, null) as T;
        }
    }
}
