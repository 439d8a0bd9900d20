// Stand-in for Android's dialogs: an open dialog is kept for the device to show, with its
// buttons, its items and its own views, and the device answers it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context) { Context = context; Owner = context as Activity ?? Host.Top; }
        public Context Context { get; }
        internal Activity Owner;
        public string TitleText { get; protected set; }
        public string MessageText { get; protected set; }
        public View View { get; protected set; }
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; protected set; } = true;
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;
        /// <summary>Buttons by their Android number: positive -1, negative -2, neutral -3.</summary>
        internal readonly Dictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> Buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        public IReadOnlyDictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> ButtonList => Buttons;
        public virtual IList<string> Items => null;

        public void SetTitle(string title) => TitleText = title;
        public void SetTitle(int id) => TitleText = AppResources.String(id);
        public void SetContentView(int layout) => View = LayoutInflater.From(Context).Inflate(layout, null);
        public void SetCancelable(bool c) => Cancelable = c;
        /// <summary>
        /// This does nothing and returns nothing. Android's version returns whether the feature was
        /// turned on.
        /// </summary>
        public void RequestWindowFeature(int f) { }
        public View FindViewById(int id) => View?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public virtual void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            lock (Host.Dialogs) Host.Dialogs.Add(this);
            OnShown();
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }
        protected virtual void OnShown() { }
        public virtual void Dismiss()
        {
            bool was;
            lock (Host.Dialogs) was = Host.Dialogs.Remove(this);
            IsShowing = false;
            if (was) DismissEvent?.Invoke(this, EventArgs.Empty);
        }
        public void Hide() => Dismiss();
        public void Cancel() { CancelEvent?.Invoke(this, EventArgs.Empty); Dismiss(); }

        /// <summary>The device presses a button (-1 positive, -2 negative, -3 neutral).</summary>
        public virtual void Press(int which)
        {
            if (Buttons.TryGetValue(which, out var b)) b.handler?.Invoke(this, new DialogClickEventArgs(which));
            if (IsShowing && AutoDismiss) Dismiss();
        }
        protected virtual bool AutoDismiss => true;
        /// <summary>The device picks item N.</summary>
        public virtual void PickItem(int n) { }
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }
        public const int ThemeTraditional = 1;
        internal List<string> items;
        internal EventHandler<DialogClickEventArgs> itemHandler;
        internal bool[] checkedItems;
        internal EventHandler<DialogMultiChoiceClickEventArgs> multiHandler;
        internal int checkedItem = -1;
        internal bool single;
        public override IList<string> Items => items;
        public bool[] CheckedItems => checkedItems;
        public int CheckedItem => checkedItem;
        public void SetMessage(string m) => MessageText = m;
        readonly Dictionary<int, Button> buttonViews = new Dictionary<int, Button>();
        /// <summary>The button's view: a click handler the app attaches to it replaces the default
        /// (answer and dismiss), as on Android.</summary>
        public Button GetButton(int which)
        {
            if (!buttonViews.TryGetValue(which, out var b))
                buttonViews[which] = b = new Button(Context) { Text = Buttons.TryGetValue(which, out var x) ? x.text : "" };
            return b;
        }
        public override void Press(int which)
        {
            if (buttonViews.TryGetValue(which, out var b) && b.HasClickHandler) { b.PerformClick(); return; }
            base.Press(which);
        }
        public override void PickItem(int n)
        {
            if (items == null || n < 0 || n >= items.Count) return;
            if (multiHandler != null) { checkedItems[n] = !checkedItems[n]; multiHandler(this, new DialogMultiChoiceClickEventArgs(n, checkedItems[n])); return; }
            checkedItem = n;
            itemHandler?.Invoke(this, new DialogClickEventArgs(n));
            if (!single && IsShowing) Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog d;
            public Builder(Context context) { d = new AlertDialog(context); }
            public Builder SetTitle(string t) { d.TitleText = t; return this; }
            public Builder SetTitle(int id) { d.TitleText = AppResources.String(id); return this; }
            public Builder SetMessage(string m) { d.MessageText = m; return this; }
            public Builder SetMessage(int id) { d.MessageText = AppResources.String(id); return this; }
            public Builder SetCancelable(bool c) { d.Cancelable = c; return this; }
            public Builder SetView(View v) { d.View = v; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> h) { d.Buttons[-1] = (text, h); return this; }
            public Builder SetPositiveButton(int id, EventHandler<DialogClickEventArgs> h) => SetPositiveButton(AppResources.String(id), h);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> h) { d.Buttons[-2] = (text, h); return this; }
            public Builder SetNegativeButton(int id, EventHandler<DialogClickEventArgs> h) => SetNegativeButton(AppResources.String(id), h);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> h) { d.Buttons[-3] = (text, h); return this; }
            public Builder SetNeutralButton(int id, EventHandler<DialogClickEventArgs> h) => SetNeutralButton(AppResources.String(id), h);
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> h) { d.items = items.ToList(); d.itemHandler = h; return this; }
            /// <summary>
            /// The same dialog is handed back on every call, so its buttons and items are shared.
            /// Android's Builder.create makes a new AlertDialog each time.
            /// </summary>
            public AlertDialog Create() => d;
            public AlertDialog Show() { d.Show(); return d; }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        /// <summary>
        /// The theme is ignored here. On Android it styles the dialog.
        /// </summary>
        public ProgressDialog(Context context, int theme) : base(context) { }
        public ProgressDialog(Context context, ProgressDialogStyle style) : base(context) { }
        public bool Indeterminate { get; set; }
        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
        {
            var p = new ProgressDialog(context) { Indeterminate = indeterminate };
            p.TitleText = title; p.MessageText = message; p.Cancelable = cancelable;
            p.Show();
            return p;
        }
    }
    public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }

    public class DatePickerDialog : AlertDialog
    {
        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DatePicker view, int year, int month, int dayOfMonth) { View = view; Year = year; Month = month; DayOfMonth = dayOfMonth; Date = new DateTime(year, month + 1, dayOfMonth); }
            public DatePicker View { get; }
            public int Year { get; }
            public int Month { get; }
            public int DayOfMonth { get; }
            public DateTime Date { get; }
        }
        public interface IOnDateSetListener : Java.Lang.IJavaObject { void OnDateSet(DatePicker view, int year, int month, int dayOfMonth); }
        readonly EventHandler<DateSetEventArgs> handler;
        readonly IOnDateSetListener listener;
        public DatePicker DatePicker { get; }
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            handler = callBack;
            DatePicker = new DatePicker(context) { DateTime = new DateTime(year, monthOfYear + 1, dayOfMonth) };
        }
        /// <summary>The device's `date` command.</summary>
        public void SetDate(DateTime date)
        {
            DatePicker.DateTime = date;
            handler?.Invoke(this, new DateSetEventArgs(DatePicker, date.Year, date.Month - 1, date.Day));
            listener?.OnDateSet(DatePicker, date.Year, date.Month - 1, date.Day);
            Dismiss();
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(TimePicker view, int hourOfDay, int minute) { View = view; HourOfDay = hourOfDay; Minute = minute; }
            public TimePicker View { get; }
            public int HourOfDay { get; }
            public int Minute { get; }
        }
        public interface IOnTimeSetListener : Java.Lang.IJavaObject { void OnTimeSet(TimePicker view, int hourOfDay, int minute); }
        readonly EventHandler<TimeSetEventArgs> handler;
        readonly IOnTimeSetListener listener;
        readonly TimePicker picker;
        /// <summary>
        /// is24HourView is ignored and the picker keeps no such setting. On Android it chooses
        /// between a 24-hour clock and an AM/PM clock.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            handler = callBack;
            picker = new TimePicker(context) { Hour = hourOfDay, Minute = minute };
        }
        /// <summary>The device's `time` command.</summary>
        public void SetTime(int hour, int minute)
        {
            picker.Hour = hour; picker.Minute = minute;
            handler?.Invoke(this, new TimeSetEventArgs(picker, hour, minute));
            listener?.OnTimeSet(picker, hour, minute);
            Dismiss();
        }
    }
}

namespace Android.Content
{
    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }
}
