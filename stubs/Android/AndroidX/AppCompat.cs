// Stand-in for AndroidX AppCompat (Xamarin.AndroidX.AppCompat): AppCompatActivity, its AlertDialog
// and the Toolbar and SearchView widgets, as the app calls them. Not the real library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using StandIn;

namespace AndroidX.AppCompat.App
{
    /// <summary>An activity with a support action bar; otherwise the host's Activity.</summary>
    public class AppCompatActivity : global::Android.App.Activity
    {
        AndroidX.AppCompat.Widget.Toolbar supportToolbar;

        /// <summary>Makes the toolbar the activity's action bar (it keeps showing the toolbar's title).</summary>
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) { supportToolbar = toolbar; }
    }

    /// <summary>AppCompat's alert dialog: shown to the device like the framework one (title, message,
    /// buttons, single-choice items), which the device answers.</summary>
    public class AlertDialog : global::Android.App.AlertDialog
    {
        protected AlertDialog(Context context) : base(context) { }

        /// <summary>Collects the settings; every Create/Show makes a new dialog from them, as Android does.</summary>
        public new class Builder : Java.Lang.Object
        {
            readonly Context context;
            string title, message;
            string[] items;
            int checkedItem = -1;
            EventHandler<DialogClickEventArgs> itemHandler;
            readonly Dictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

            public Builder(Context context) { this.context = context; }
            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                this.items = items; this.checkedItem = checkedItem; itemHandler = handler; return this;
            }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[-1] = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[-2] = (text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(AppResources.String(textId), handler);
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) { buttons[-3] = (AppResources.String(textId), handler); return this; }

            public AlertDialog Create()
            {
                var d = new AlertDialog(context) { TitleText = title, MessageText = message };
                foreach (var b in buttons) d.Buttons[b.Key] = b.Value;
                if (items != null) { d.items = items.ToList(); d.checkedItem = checkedItem; d.itemHandler = itemHandler; d.single = true; }
                return d;
            }

            public AlertDialog Show() { var d = Create(); d.Show(); return d; }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    /// <summary>The app bar of a layout; SetSupportActionBar makes it the activity's action bar.</summary>
    public class Toolbar : ViewGroup
    {
        static readonly XNamespace App = "http://schemas.android.com/apk/res-auto";
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context) { }
        public string Title { get; set; }

        protected internal override void Inflated(XElement e)
        {
            base.Inflated(e);
            Title = AppResources.Text((string)e.Attribute(App + "title"));
        }
    }

    /// <summary>The search box of an action bar. The device types into it with SetQuery(text, submit),
    /// which raises QueryTextChange (when the text changes) and, with submit, QueryTextSubmit.</summary>
    public class SearchView : global::Android.Widget.LinearLayout
    {
        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }
        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }

        public SearchView(Context context) : base(context) { }
        public SearchView(Context context, IAttributeSet attrs) : base(context) { }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
        public string Query { get; private set; } = "";

        public void SetQuery(string query, bool submit)
        {
            query = query ?? "";
            if (query != Query)
            {
                Query = query;
                QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, query));
            }
            if (submit && query.Length > 0) QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, query));
        }
    }
}
