// Stand-in for Firebase (FirebaseApp), Firebase Cloud Messaging (FirebaseMessagingService,
// RemoteMessage) and Firebase.Iid (the instance token): no Google servers; the token is the one the
// device was given (Host.PushToken) and a data message is what the device's `push key=value ...`
// hands to FirebaseMessagingService.Deliver.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using StandIn;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        /// <summary>The app's Firebase instance once InitializeApp was called (null before).</summary>
        public static FirebaseApp Instance { get; private set; }
        public static FirebaseApp InitializeApp(Context context) => Instance ?? (Instance = new FirebaseApp());
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        /// <summary>The device's push token (null if the device has none).</summary>
        public string Token => Host.PushToken;
    }
}

namespace Firebase.Messaging
{
    /// <summary>A data message: the key=value pairs the device pushed.</summary>
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = new Dictionary<string, string>(data); }
        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        public override IBinder OnBind(Intent intent) => null;
        public virtual void OnMessageReceived(RemoteMessage message) { }

        /// <summary>
        /// The device's `push key=value ...`: creates the app's messaging service (the subclass whose
        /// intent filter takes com.google.firebase.MESSAGING_EVENT, else any subclass) and hands it
        /// the message on the UI thread. False if the app has no such service.
        /// </summary>
        public static bool Deliver(IDictionary<string, string> data)
        {
            var subclasses = Host.AppAssembly.GetTypes().Where(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            var type = subclasses.FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(MessagingEvent)))
                       ?? subclasses.FirstOrDefault();
            if (type == null) return false;
            var message = new RemoteMessage(data);
            Host.Post(() =>
            {
                var service = (FirebaseMessagingService)Activator.CreateInstance(type);
                service.OnCreate();
                service.OnMessageReceived(message);
            });
            return true;
        }
    }
}
