// Stand-in for the Java namespaces the app imports without using any of their types (Xamarin
// binds them; the app's files keep the usings). Each holds one internal marker, invisible to the
// app, so it cannot make any of the app's names ambiguous. Code of the stand-in inside a Java.*
// namespace must write System.Math: `Math` there now names the namespace Java.Math.
namespace Java.Security { internal static class NamespaceMarker { } }
namespace Java.Text { internal static class NamespaceMarker { } }
namespace Java.Lang.Reflect { internal static class NamespaceMarker { } }
namespace Java.Nio.Channels { internal static class NamespaceMarker { } }
namespace Java.Net { internal static class NamespaceMarker { } }
namespace Java.Math { internal static class NamespaceMarker { } }
namespace Java.Util { internal static class NamespaceMarker { } }
namespace Java.Util.Logging { internal static class NamespaceMarker { } }
namespace Java.Interop { internal static class NamespaceMarker { } }
namespace Javax.Net.Ssl { internal static class NamespaceMarker { } }

// Xamarin.Android.Net (AndroidClientHandler) is imported by the app and none of its types are used.
namespace Xamarin.Android.Net { internal static class NamespaceMarker { } }
