using System;
using System.Linq;
using Android.App;
using Android.Content;

namespace FW_Android.Klasy
{
    /// <summary>
    /// Questions about objects and components asked by their type, and the objects list rows wrap.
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
        /// The .NET object a list row wraps (Xamarin hands a .NET row out in a Java object that
        /// holds it as Instance), or null when it wraps none of type T.
        /// </summary>
        public static T Cast<T>(this Java.Lang.Object obj) where T : class
        {
            var propertyInfo = obj.GetType().GetProperty("Instance");
            return propertyInfo == null ? null : propertyInfo.GetValue(obj, null) as T;
        }
    }
}
