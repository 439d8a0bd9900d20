// Stand-in for the Java runtime types that Xamarin.Android binds (Java.Lang, Android.Runtime).
using System;

namespace Java.Lang
{
    /// <summary>
    /// Plain .NET classes stand in for bound Java types: Dispose frees nothing, and values turned
    /// into Java.Lang.Object are wrapped in JavaValue, where Xamarin makes Java.Lang.String,
    /// Java.Lang.Integer and the like.
    /// </summary>
    public interface IJavaObject : IDisposable { }

    public class Object : IJavaObject
    {
        public virtual void Dispose() { }
        /// <summary>Wraps a .NET value the way Xamarin hands one to Java.</summary>
        public static implicit operator Object(string s) => new JavaValue<string>(s);
        public static implicit operator Object(int s) => new JavaValue<int>(s);
        public static implicit operator Object(bool s) => new JavaValue<bool>(s);
        public static implicit operator Object(double s) => new JavaValue<double>(s);
        public static implicit operator Object(long s) => new JavaValue<long>(s);
        public static implicit operator Object(float s) => new JavaValue<float>(s);
        public static implicit operator Object(Java.Lang.Object[] s) => new JavaValue<Java.Lang.Object[]>(s);
        public static explicit operator string(Object o) => o?.ToString();
        public static explicit operator int(Object o) => ((JavaValue<int>)o).Value;
    }

    /// <summary>A .NET value held in a Java object (what JavaObjectExtensions wraps).</summary>
    public class JavaValue<T> : Object
    {
        public T Value { get; }
        public JavaValue(T value) { Value = value; }
        /// <summary>The wrapped value, as Xamarin's wrapper (Android.Runtime.JavaObject) names it; the app reads it by reflection.</summary>
        public T Instance => Value;
        public override string ToString() => Value?.ToString();
        public override bool Equals(object obj) => obj is JavaValue<T> o && Equals(o.Value, Value);
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }
    public class RuntimeException : Exception { public RuntimeException(string m) : base(m) { } }
    public class IllegalStateException : Exception { public IllegalStateException(string m) : base(m) { } }
    public class IllegalArgumentException : RuntimeException { public IllegalArgumentException(string m) : base(m) { } }

    /// <summary>java.lang.Long, as the Telerik binding hands dates (SelectedDates).</summary>
    public sealed class Long : Object
    {
        readonly long value;
        public Long(long value) { this.value = value; }
        public long LongValue() => value;
        public static explicit operator Long(long value) => new Long(value);
        public static explicit operator long(Long value) => value.value;
        public override bool Equals(object obj) => obj is Long o && o.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString();
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        /// <summary>
        /// A plain .NET type test, so it throws where Xamarin's JavaCast would succeed through a
        /// Java-side cast.
        /// </summary>
        public static T JavaCast<T>(this Java.Lang.IJavaObject instance) where T : class => instance as T ?? throw new InvalidCastException(instance?.GetType() + " is not " + typeof(T));
    }
}
