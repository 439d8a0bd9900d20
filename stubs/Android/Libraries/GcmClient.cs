// Stand-in for Gcm.Client (the old Google Cloud Messaging client): no Google servers; it records
// the sender ids the app registers with and answers with the device's push token (Host.PushToken).
using System.Collections.Generic;
using Android.Content;
using StandIn;

namespace Gcm.Client
{
    public static class GcmClient
    {
        /// <summary>The sender ids the app registered with, in order.</summary>
        public static readonly List<string> SenderIds = new List<string>();
        static string registrationId = "";

        public static void CheckDevice(Context context) { }
        public static void CheckManifest(Context context) { }

        public static void Register(Context context, params string[] senderIds)
        {
            lock (SenderIds) SenderIds.AddRange(senderIds);
            registrationId = Host.PushToken ?? "";
        }

        /// <summary>The registration id: empty until the app registered.</summary>
        public static string GetRegistrationId(Context context) => registrationId;
    }
}
