// Stand-in for Telerik UI for Xamarin.Android's calendar (Com.Telerik.Widget.Calendar,
// ...Calendar.Events, ...Calendar.EventsManager) and the Telerik.XamarinForms namespaces src/ imports.
// No month grid is drawn: the calendar keeps its EventAdapter's events, its selection and display
// date; a tap on a day (SelectDate, the device's hook) selects it and, in Inline or Popup events
// mode, opens that day's events in the calendar's events list through EventsManager.Adapter.
// Dates are Java milliseconds (local time zone), as in the Telerik API.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Com.Telerik.Widget.Calendar.Events;
using StandIn;

namespace Com.Telerik.Widget.Calendar
{
    public enum CalendarSelectionMode { None, Single, Multiple, Range }

    public class RadCalendarView : ViewGroup
    {
        public interface IOnSelectedDatesChangedListener : Java.Lang.IJavaObject
        {
            void OnSelectedDatesChanged(SelectionContext context);
        }

        /// <summary>What changed in a selection (dates as Java milliseconds).</summary>
        public class SelectionContext : Java.Lang.Object
        {
            internal SelectionContext(IList<Java.Lang.Long> oldSelection, IList<Java.Lang.Long> newSelection)
            {
                OldSelection = oldSelection;
                NewSelection = newSelection;
                DatesAdded = newSelection.Where(d => !oldSelection.Contains(d)).ToList();
                DatesRemoved = oldSelection.Where(d => !newSelection.Contains(d)).ToList();
            }
            public IList<Java.Lang.Long> OldSelection { get; }
            public IList<Java.Lang.Long> NewSelection { get; }
            public IList<Java.Lang.Long> DatesAdded { get; }
            public IList<Java.Lang.Long> DatesRemoved { get; }
        }

        public class SelectedDatesChangedEventArgs : EventArgs
        {
            public SelectedDatesChangedEventArgs(SelectionContext p0) { P0 = p0; }
            public SelectionContext P0 { get; }
        }

        List<Java.Lang.Long> selected = new List<Java.Lang.Long>();
        EventAdapter eventAdapter;
        IOnSelectedDatesChangedListener selectedDatesChangedListener;

        public RadCalendarView(Context context) : base(context)
        {
            eventAdapter = new EventAdapter(this);
            EventsManager = new CalendarEventsManager(this);
            AddView(EventsManager.ListView);
            DisplayDate = DayStart(DateTime.Today);
        }
        public RadCalendarView(Context context, IAttributeSet attrs) : this(context) { }

        public event EventHandler<SelectedDatesChangedEventArgs> SelectedDatesChanged;

        public class InlineEventSelectedEventArgs : EventArgs
        {
            public InlineEventSelectedEventArgs(global::Com.Telerik.Widget.Calendar.EventsManager.EventInfo p0) { P0 = p0; }
            public global::Com.Telerik.Widget.Calendar.EventsManager.EventInfo P0 { get; }
        }
        /// <summary>A tap on one of the open day's inline events.</summary>
        public event EventHandler<InlineEventSelectedEventArgs> InlineEventSelected;
        internal void OnInlineEvent(int position) => InlineEventSelected?.Invoke(this, new InlineEventSelectedEventArgs(EventsManager.EventInfos[position]));

        public EventAdapter EventAdapter
        {
            get => eventAdapter;
            set { eventAdapter = value ?? new EventAdapter(this); NotifyDataChanged(); }
        }
        /// <summary>Shows the events of the tapped day (Inline, Popup); Normal only marks them in the cells.</summary>
        public EventsDisplayMode EventsDisplayMode { get; set; } = EventsDisplayMode.Normal;
        public CalendarEventsManager EventsManager { get; }
        public CalendarSelectionMode SelectionMode { get; set; } = CalendarSelectionMode.Multiple;
        /// <summary>The date whose month (or week) is on show.</summary>
        public long DisplayDate { get; set; }

        /// <summary>Redraws the events (and the open events list) after the adapter's events changed.</summary>
        public void NotifyDataChanged() => EventsManager.Refresh();

        /// <summary>
        /// The device taps the cell of `day`: the selection changes as the selection mode says, the
        /// calendar shows that day, and in Inline or Popup mode the day's events open (Single selection only).
        /// </summary>
        public void SelectDate(DateTime day)
        {
            if (SelectionMode == CalendarSelectionMode.None) return;
            var d = new Java.Lang.Long(DayStart(day));
            DisplayDate = d.LongValue();
            List<Java.Lang.Long> next;
            if (SelectionMode == CalendarSelectionMode.Multiple)
                next = selected.Contains(d) ? selected.Where(x => !x.Equals(d)).ToList() : selected.Concat(new[] { d }).ToList();
            else
                next = new List<Java.Lang.Long> { d };
            Select(next);
            if (EventsDisplayMode == EventsDisplayMode.Normal) return;
            if (SelectionMode != CalendarSelectionMode.Single)
                throw new Java.Lang.IllegalStateException("Events can be displayed inline or in a popup only with CalendarSelectionMode.Single");
            EventsManager.ShowEvents(d.LongValue());
        }

        void Select(List<Java.Lang.Long> next)
        {
            var old = selected;
            selected = next;
            if (old.SequenceEqual(next)) return;
            var context = new SelectionContext(old, next.ToList());
            selectedDatesChangedListener?.OnSelectedDatesChanged(context);
            SelectedDatesChanged?.Invoke(this, new SelectedDatesChangedEventArgs(context));
        }

        internal static long DayStart(DateTime day)
        {
            var d = DateTime.SpecifyKind(day.Date, DateTimeKind.Unspecified);
            return new DateTimeOffset(d, TimeZoneInfo.Local.GetUtcOffset(d)).ToUnixTimeMilliseconds();
        }
        internal static long DayStart(long millis) => DayStart(ToDateTime(millis));
        internal static DateTime ToDateTime(long millis) => DateTimeOffset.FromUnixTimeMilliseconds(millis).ToLocalTime().DateTime;
    }

    /// <summary>
    /// The calendar's events manager (Telerik's EventsManager; named so here because src/ imports
    /// Com.Telerik.Widget.Calendar.EventsManager as the namespace of EventInfo): the list of the open
    /// day's events, whose rows the Adapter makes from EventsManager.EventInfo items.
    /// </summary>
    public class CalendarEventsManager : Java.Lang.Object
    {
        readonly RadCalendarView owner;
        ArrayAdapter adapter;
        long? openDay;

        internal CalendarEventsManager(RadCalendarView owner)
        {
            this.owner = owner;
            ListView = new ListView(owner.Context) { Visibility = ViewStates.Gone };
            ListView.ItemClick += (s, e) => owner.OnInlineEvent(e.Position);
            adapter = new ArrayAdapter(owner.Context, Android.Resource.Layout.SimpleListItem1);
        }

        /// <summary>Makes the rows of the open events list; its items are EventsManager.EventInfo.</summary>
        public ArrayAdapter Adapter
        {
            get => adapter;
            set { adapter = value; Refresh(); }
        }
        /// <summary>The open events list (a child of the calendar), whose rows the device reads.</summary>
        public ListView ListView { get; }
        public IList<global::Com.Telerik.Widget.Calendar.EventsManager.EventInfo> EventInfos { get; private set; } = new List<global::Com.Telerik.Widget.Calendar.EventsManager.EventInfo>();

        internal void ShowEvents(long day)
        {
            openDay = day;
            Refresh();
        }

        internal void Refresh()
        {
            EventInfos = openDay == null ? new List<global::Com.Telerik.Widget.Calendar.EventsManager.EventInfo>()
                : owner.EventAdapter.GetEventsForDate(openDay.Value).Select(e => new global::Com.Telerik.Widget.Calendar.EventsManager.EventInfo(e)).ToList();
            if (adapter != null)
            {
                adapter.Clear();
                adapter.AddAll(EventInfos.ToList());
            }
            if (!ReferenceEquals(ListView.Adapter, adapter)) ListView.Adapter = adapter;
            ListView.Visibility = EventInfos.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}

namespace Com.Telerik.Widget.Calendar.Events
{
    public enum EventsDisplayMode { Normal, Inline, Popup }

    public class Event : Java.Lang.Object
    {
        public Event(string title, long startDate, long endDate) { Title = title; StartDate = startDate; EndDate = endDate; }
        public string Title { get; set; }
        public long StartDate { get; set; }
        public long EndDate { get; set; }
        public string Details { get; set; }
        public override string ToString() => Title;
    }

    /// <summary>The calendar's events.</summary>
    public class EventAdapter : Java.Lang.Object
    {
        IList<Event> events;
        public EventAdapter(RadCalendarView owner) : this(owner, new List<Event>()) { }
        public EventAdapter(RadCalendarView owner, IList<Event> events) { Owner = owner; this.events = events ?? new List<Event>(); }
        public RadCalendarView Owner { get; }

        public virtual IList<Event> Events
        {
            get => events;
            set { events = value ?? new List<Event>(); Owner?.NotifyDataChanged(); }
        }

        /// <summary>The events that take place on the day of `date` (Java milliseconds), by start time.</summary>
        public virtual IList<Event> GetEventsForDate(long date)
        {
            long start = RadCalendarView.DayStart(date);
            long end = RadCalendarView.DayStart(RadCalendarView.ToDateTime(start).AddDays(1));
            return events.Where(e => EventShouldBeVisible(e, start, end)).OrderBy(e => e.StartDate).ToList();
        }

        protected virtual bool EventShouldBeVisible(Event e, long dateStart, long dateEnd) =>
            e.StartDate < dateEnd && (e.EndDate > dateStart || e.StartDate >= dateStart);
    }
}

namespace Com.Telerik.Widget.Calendar.EventsManager
{
    /// <summary>One event as the events list shows it (Telerik's EventsManager.EventInfo).</summary>
    public class EventInfo : Java.Lang.Object
    {
        readonly Event e;
        internal EventInfo(Event e) { this.e = e; }
        public Event OriginalEvent() => e;
        public override string ToString() => e.Title;
    }
}

namespace Telerik.XamarinForms.Input
{
    // src/ imports this namespace but calls nothing in it; a namespace needs a type to exist.
    internal static class NamespacePlaceholder { }
}

namespace Telerik.XamarinForms.DataControls
{
    // src/ imports this namespace but calls nothing in it; a namespace needs a type to exist.
    internal static class NamespacePlaceholder { }
}
