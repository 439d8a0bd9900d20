// Stand-in for AndroidX Core (Xamarin.AndroidX.Core): NotificationCompat.Builder building the host's
// Notification, TaskStackBuilder making the notification's tap intent, MenuItemCompat; and the
// AndroidX.Lifecycle namespace the app imports. Not the real library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using StandIn;

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        /// <summary>Collects what the notification shows; Build makes the host's Notification from it.</summary>
        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            string title, text, channelId;
            int smallIcon;
            Android.Graphics.Bitmap largeIcon;
            PendingIntent contentIntent;
            bool autoCancel, ongoing;
            Android.Net.Uri sound;
            long[] vibrate;

            public Builder(Context context) { this.context = context; }
            public Builder SetContentTitle(string title) { this.title = title; return this; }
            public Builder SetContentText(string text) { this.text = text; return this; }
            public Builder SetSmallIcon(int icon) { smallIcon = icon; return this; }
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) { largeIcon = icon; return this; }
            public Builder SetContentIntent(PendingIntent intent) { contentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { this.autoCancel = autoCancel; return this; }
            public Builder SetOngoing(bool ongoing) { this.ongoing = ongoing; return this; }
            public Builder SetChannelId(string channelId) { this.channelId = channelId; return this; }
            public Builder SetSound(Android.Net.Uri sound) { this.sound = sound; return this; }
            public Builder SetVibrate(long[] pattern) { vibrate = pattern; return this; }

            public Notification Build() => new Notification
            {
                Title = title,
                Text = text,
                ContentIntent = contentIntent,
                AutoCancel = autoCancel,
                Ongoing = ongoing,
                ChannelId = channelId,
                Flags = (autoCancel ? NotificationFlags.AutoCancel : 0) | (ongoing ? NotificationFlags.OngoingEvent : 0),
            };
        }
    }

    /// <summary>The back stack a notification's tap starts: no activity of the app declares a parent
    /// (ParentActivity), so the stack is the next intent, started as a new task as Android does.</summary>
    public class TaskStackBuilder : Java.Lang.Object
    {
        readonly Context context;
        readonly List<Intent> intents = new List<Intent>();
        TaskStackBuilder(Context context) { this.context = context; }

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);
        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass) => this;
        public TaskStackBuilder AddNextIntent(Intent nextIntent) { intents.Add(nextIntent); return this; }

        public PendingIntent GetPendingIntent(int requestCode, int flags)
        {
            if (intents.Count == 0) throw new InvalidOperationException("No intents added to TaskStackBuilder; cannot getPendingIntent");
            var intent = new Intent(intents[intents.Count - 1]).AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            return PendingIntent.GetActivity(context, requestCode, intent, (PendingIntentFlags)flags);
        }
    }
}

namespace AndroidX.Core.View
{
    public class MenuItemCompat : Java.Lang.Object
    {
        /// <summary>The item's action view (the menu inflater makes it from app:actionViewClass).</summary>
        public static global::Android.Views.View GetActionView(IMenuItem item) => item?.ActionView;
    }
}

namespace AndroidX.Lifecycle
{
    // The app imports this namespace (MainActivity) but uses none of its types.
    internal static class NamespaceMarker { }
}
