using Android.Content;
using Android.Net;

namespace FW_Android.Klasy.ConnTest
{
    /// <summary>
    /// Whether the phone has a network connection right now.
    /// </summary>
    public static class Connectivity
    {
        public static bool IsConnected(Context kontekst)
        {
            var manager = (ConnectivityManager)kontekst.GetSystemService(Context.ConnectivityService);
            NetworkInfo activeConnection = manager.ActiveNetworkInfo;
            return activeConnection != null && activeConnection.IsConnected;
        }
    }
}
