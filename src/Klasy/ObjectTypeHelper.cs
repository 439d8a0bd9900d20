namespace FW_Android.Klasy
{
    /// <summary>
    /// Lists hand their rows out as Java objects; a .NET row comes wrapped in one that holds it
    /// as Instance.
    /// </summary>
    public static class ObjectTypeHelper
    {
        /// <summary>
        /// The .NET object a list row wraps, or null when it wraps none of type T.
        /// </summary>
        public static T Cast<T>(this Java.Lang.Object obj) where T : class
        {
            var propertyInfo = obj.GetType().GetProperty("Instance");
            return propertyInfo == null ? null : propertyInfo.GetValue(obj, null) as T;
        }
    }
}
