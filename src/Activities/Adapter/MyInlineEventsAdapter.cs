/*
 * Adapters that turn in-memory lists into Android list rows: calendar job events, storage places,
 * products, notes, devices, extra device fields and costs. Each GetView reuses the recycled row
 * when one is given, inflates the row layout otherwise, and then sets every bound field again.
 * Several rows also store ids, raw addresses or URLs as the text of TextViews. Click handlers read
 * those values back by searching the clicked button's parent view. Handlers that touch the shared
 * database first lock DbSynchro.SyncObject, then reload the owning screen's list.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Widget;
using Android.Content;
using Android.App;
using Android.Graphics;
using FW_Android.Klasy;
using System.Linq;
using System.Threading.Tasks;
using FW_Android.Klasy.Baza;
using Newtonsoft.Json;
using Android.Views;
using static Android.App.ActionBar;
using Android.Util;
using Com.Telerik.Widget.Calendar.Events;
using Com.Telerik.Widget.Calendar.EventsManager;

namespace FW_Android.Activities.Adapter
{
    /// <summary>
    /// Renders Telerik calendar events as job rows, each with a status icon, a progress bar for
    /// elapsed time, and buttons that dial the phone or open a map. The adapter is itself the click
    /// listener for those buttons.
    /// </summary>
    public class MyInlineEventsAdapter : ArrayAdapter, View.IOnClickListener
    {
        private LayoutInflater layoutInflater;
        private Activity context;
        /// <summary>
        /// Overwritten by each GetView call, so it holds the full address of whichever row was
        /// bound last.
        /// </summary>
        private string adresCalosc;
        /// <summary>
        /// The base class is given event_list_item, but GetView inflates zlecenie_list_item itself
        /// for each new row.
        /// </summary>
        public MyInlineEventsAdapter(Activity context) :
            base(context, Resource.Layout.event_list_item)
        {
            this.context = context;
            this.layoutInflater = LayoutInflater.From(context);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            // GetItem returns a Java object, so the list must hold EventInfo items. OriginalEvent
            // gives back the Telerik Event whose Details string carries the job.
            EventInfo eventInfo = (EventInfo)GetItem(position);
            Event eventItem = eventInfo.OriginalEvent();

            // Details must contain a ListaDzien JSON object, because every field read below
            // assumes deserialization produced one.
            ListaDzien item = JsonConvert.DeserializeObject<FW_Android.Klasy.ListaDzien>(eventItem.Details);
            // The typeface is loaded from the app's assets on every call.
            Typeface tf = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Roboto-Medium.ttf");

            DisplayMetrics metrics = parent.Resources.DisplayMetrics;

            // Dividing pixels by density gives the width in dp. For example, 1080 px at density
            // 3.0 is 360 dp, which is under 400, so the texts below are shortened.
            int widthDp = (int)(metrics.WidthPixels / parent.Resources.DisplayMetrics.Density);
            int heightDp = (int)(metrics.HeightPixels / parent.Resources.DisplayMetrics.Density);

            // A recycled view still shows the previous row's values, so each field below is set
            // again on every call.
            if (convertView == null)
            {
                var appLayoutService = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
                convertView = appLayoutService.Inflate(Resource.Layout.zlecenie_list_item, null);
            }

            string firma, adres;


            firma = item.Firma;
            adres = item.adres;
            // The untrimmed address is kept here, and it also goes into zlecenieAdresDupa below.
            adresCalosc = item.adres;

            // Only narrow screens shorten text. A name longer than 25 characters keeps its first
            // 20 plus "...", so 30 characters become 23, while a 24-character name stays whole. An
            // address longer than 30 keeps its first 25 plus "...".
            if (widthDp < 400)
            {
                if (firma.Length > 25)
                {
                    firma = firma.Substring(0, 20) + "...";
                }

                if (adres.Length > 30)
                {
                    adres = adres.Substring(0, 25) + "...";
                }
            }

            // Status picks the icon: 0, 1, 2 to 97 except 49 and 50, then 99, 49, 50 and 98 each
            // have their own picture; 100 and above set no icon and keep the recycled one.
            if (item.status == 0)
            {
                convertView.FindViewById<ImageView>(Resource.Id.urgented).SetImageResource(Resource.Drawable.fw_informacia);

            }
            else if (item.status == 1)
            {
                convertView.FindViewById<ImageView>(Resource.Id.urgented).SetImageResource(Resource.Drawable.oczekujace01);
            }
            else if (item.status >= 2 && item.status != 49 && item.status != 50 && item.status < 98)
            {
                convertView.FindViewById<ImageView>(Resource.Id.urgented).SetImageResource(Resource.Drawable.jestpotwierdzony);
            }
            else if (item.status == 99)
            {
                convertView.FindViewById<ImageView>(Resource.Id.urgented).SetImageResource(Resource.Drawable.fw_stop);
            }
            else if (item.status == 49)
            {
                convertView.FindViewById<ImageView>(Resource.Id.urgented).SetImageResource(Resource.Drawable.fw_offstop);
            }
            else if (item.status == 50)
            {
                convertView.FindViewById<ImageView>(Resource.Id.urgented).SetImageResource(Resource.Drawable.fw_plus);
            }
            else if (item.status == 98)
            {
                convertView.FindViewById<ImageView>(Resource.Id.urgented).SetImageResource(Resource.Drawable.fw_wrench);
            }

            var progress = convertView.FindViewById<Android.Widget.ProgressBar>(Resource.Id.zlecenieProgress);


            // Year 1 is DateTime's default value, meaning no end time was given. The job is then
            // treated as a two-hour slot from its start. item was just deserialized, so this
            // change stays local to this call.
            if (item.dataDo.Year == 1)
            {
                item.dataDo = item.data.AddHours(2);
            }


            // The progress value below is a percentage, so the maximum is 100.
            progress.Max = 100;

            // Job length in whole minutes, reached through a string round trip and Decimal.Round.
            // Decimal.Round rounds halves to even, so 90.5 minutes gives 90. Example: 09:00 to
            // 11:00 gives 120.
            int calytime =
                int.Parse(Decimal.Round(
                    Decimal.Parse((item.dataDo - item.data).TotalMinutes.ToString()), 0)
                    .ToString());

            // Minutes left until the end time, rounded the same way. Once the end time has passed,
            // the value is held at 0.
            int time =
                int.Parse(Decimal.Round(Decimal.Parse((item.dataDo - DateTime.Now).TotalMinutes.ToString()), 0).ToString())>0
                ?
                int.Parse(Decimal.Round(Decimal.Parse((item.dataDo - DateTime.Now).TotalMinutes.ToString()), 0).ToString())
                : 0;

            // Percentage of the slot already elapsed. With 120 minutes in total and 30 left, (120
            // - 30) / 120 * 100 = 75. A zero-length slot gives 0, and a finished slot gives 100.
            decimal zaokraglenie =
                calytime == 0 ? 0 : time == 0 ? 100 : Decimal.Round((decimal)(calytime - time) / (decimal)calytime * 100, 0);

            // Before the job starts, the minutes left exceed the job length and the ratio goes
            // negative. For example, a 120-minute job starting in an hour gives (120 - 180) / 120
            // * 100 = -50, which becomes 0 here.
            if (zaokraglenie < 0)
                zaokraglenie = 0;

            progress.Progress = (int)zaokraglenie;

            // Values 51 to 79 switch to the orange drawable and 81 and up to red. Any other value
            // leaves whatever drawable the view already has.
            if (progress.Progress > 50 && progress.Progress < 80)
            {
                progress.ProgressDrawable = context.Resources.GetDrawable(Resource.Drawable.zlecenieProgresOrange);
            }
            else if (progress.Progress > 80)
            {
                progress.ProgressDrawable = context.Resources.GetDrawable(Resource.Drawable.zlecenieProgresRed);
            }


            #region bind


            // The title and address shown here may be shortened. The full address is written
            // separately to zlecenieAdresDupa, and the map button reads it from there.
            convertView.FindViewById<TextView>(Resource.Id.zlecenieFirma).Text = firma;
            convertView.FindViewById<TextView>(Resource.Id.zlecenieFirma).SetTypeface(tf, TypefaceStyle.Bold);

            convertView.FindViewById<TextView>(Resource.Id.zlecenieAdres).Text = adres;
            convertView.FindViewById<TextView>(Resource.Id.zlecenieAdres).SetTypeface(tf, TypefaceStyle.Normal);

            // The call button reads this text back to build the tel: URI.
            convertView.FindViewById<TextView>(Resource.Id.zlecenieTelefon).Text = item.telefon;
            convertView.FindViewById<TextView>(Resource.Id.zlecenieAdresDupa).Text = item.adres;

            // "t" is the current culture's short time pattern, so only the start time of day is
            // shown.
            convertView.FindViewById<TextView>(Resource.Id.zlecenieGodzina).Text = item.data.ToString("t");


            convertView.FindViewById<TextView>(Resource.Id.zlecenieGodzina).SetTypeface(tf, TypefaceStyle.Normal);

            // Both buttons share this adapter as their listener, and OnClick tells them apart by
            // view id.
            convertView.FindViewById<ImageButton>(Resource.Id.call).SetOnClickListener(this);
            convertView.FindViewById<ImageButton>(Resource.Id.mapButton).SetOnClickListener(this);

            // Jobs marked additional get a leading asterisk. The job number and the person appear
            // on two lines.
            if ((item.additional == true))
            {
                convertView.FindViewById<TextView>(Resource.Id.zlecenieSymbol).Text = "*" + item.numerZlecenia + System.Environment.NewLine + item.osoba;
            }
            else
            {
                convertView.FindViewById<TextView>(Resource.Id.zlecenieSymbol).Text = item.numerZlecenia + System.Environment.NewLine + item.osoba;
            }

            // The ids are written as text, using + "" to convert them, so code holding the row can
            // read them back.
            convertView.FindViewById<TextView>(Resource.Id.zlecenieSymboltext).Text = item.kontrahentID + "";
            convertView.FindViewById<TextView>(Resource.Id.zlecenieFirmaId).Text = item.firmaID + "";
            convertView.FindViewById<TextView>(Resource.Id.zlecenieSymboltextServerID).Text = item.ZlecenieId + "";
            convertView.FindViewById<TextView>(Resource.Id.zlecenieSerwisantId).Text = item.serwisantID + "";

            // The map button uses these coordinates when GPS coordinates are enabled in settings.
            convertView.FindViewById<TextView>(Resource.Id.zlecenieLat).Text = item.lat;
            convertView.FindViewById<TextView>(Resource.Id.zlecenieLng).Text = item.lng;

            #endregion
            return convertView;
        }


        /// <summary>
        /// Both branches find the row through v.Parent, so each button must sit directly inside the
        /// view that holds the TextViews it reads.
        /// </summary>
        public void OnClick(View v)
        {
            if (v.Id == Resource.Id.call)
            {
                var vi = (View)v.Parent;

                TextView number = vi.FindViewById<TextView>(Resource.Id.zlecenieTelefon);

                // ActionView with a tel: URI opens the dialer with the number filled in, instead
                // of placing the call.
                var callIntent = new Intent(Android.Content.Intent.ActionView);
                callIntent.SetFlags(ActivityFlags.ClearTop);
                var uri = "tel:" + number.Text;
                callIntent.SetData(Android.Net.Uri.Parse(uri));
                context.StartActivity(callIntent);
            }
            if (v.Id == Resource.Id.mapButton)
            {
                try
                {

                    // The setting comes from the first ustawienia row. With no rows,
                    // FirstOrDefault yields false and the address search is used.
                    bool gpsCordsValue = false;

                    // The lock keeps this query from running at the same time as other users of
                    // DbSynchro.db.
                    lock (DbSynchro.SyncObject)
                    {
                        gpsCordsValue = DbSynchro.db.Table<ustawienia>().Select(x => x.gpsCords).FirstOrDefault();
                    }

                    var vi = (View)v.Parent;

                    // This is the untrimmed address written by GetView, not the shortened one
                    // shown on screen.
                    TextView adres = vi.FindViewById<TextView>(Resource.Id.zlecenieAdresDupa);
                    // Zoom level 20 is added to the query; the address is encoded so that a #, &
                    // or ? stays part of it.
                    var geoUri = Android.Net.Uri.Parse("geo:0,0?q=" + System.Uri.EscapeDataString(adres.Text) + "&z="+20);

                    // Coordinates replace the address query only when a latitude is present and
                    // the setting is on. The commas are replaced because coordinates stored like
                    // "52,23" must become "52.23" in a geo URI.
                    if (!String.IsNullOrEmpty(vi.FindViewById<TextView>(Resource.Id.zlecenieLat).Text) & gpsCordsValue)
                    {
                        geoUri = Android.Net.Uri.Parse("geo:0,0?q=" + 

                            vi.FindViewById<TextView>(Resource.Id.zlecenieLat)

                            .Text.Replace(",", ".") + 
                            "," + 
                            vi.FindViewById<TextView>(Resource.Id.zlecenieLng)
                            
                            .Text.Replace(",", ".") + "&z=" + 20);
                    }

                    // ActionView on a geo: URI lets the device's map app handle the query.
                    var mapIntent = new Intent(Intent.ActionView, geoUri);
                    mapIntent.SetFlags(ActivityFlags.ClearTop);
                    // Any failure, including having no map app, is shown in a toast.
                    context.StartActivity(mapIntent);
                }
                catch (Exception ex)
                {
                    Toast.MakeText(context, ex.Message, ToastLength.Long).Show();
                }
            }
        }
        class ViewHolder : Java.Lang.Object
        {
            public TextView eventTitle, eventTime;
        }
    }

    /// <summary>
    /// Lists storage places by name, keeping each StorageID in the row. Its OnClick opens a map or
    /// the dialer, depending on the id of the clicked view.
    /// </summary>
    public class StorageListAdapter : BaseAdapter<MobileStorage>, View.IOnClickListener
    {
        List<MobileStorage> items;
        Activity context;

        private string adresCalosc;

        public StorageListAdapter(Activity context, List<MobileStorage> items) : base()
        {
            this.context = context;
            this.items = items;
        }

        /// <summary>
        /// The position doubles as the item id, so ids change whenever the list order changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            MobileStorage item = items[position];
            View view = convertView;

            Typeface tf = Typeface.CreateFromAsset(Android.App.Application.Context.Assets,"fonts/Roboto-Medium.ttf");

            DisplayMetrics metrics = parent.Resources.DisplayMetrics;

            int widthDp =  (int)(metrics.WidthPixels / parent.Resources.DisplayMetrics.Density);
            int heightDp = (int)(metrics.HeightPixels / parent.Resources.DisplayMetrics.Density);
           

            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.zlecenie_list_item2, null);

            view.FindViewById<TextView>(Resource.Id.step_title).Text = item.nazwa;
            view.FindViewById<TextView>(Resource.Id.step_title).SetTypeface(tf, TypefaceStyle.Bold);
            // The storage id is kept as row text so code holding the row can recover it.
            view.FindViewById<TextView>(Resource.Id.StarageId).Text = item.StorageID+"";

            return view;
        }

        public void OnClick(View v)
        {
            switch (v.Id) { 
            
                case Resource.Id.mapButton:
                    try
                    {
                        
                        var vi = (View)v.Parent;

                        Android.Net.Uri geoUri;

                        // The address is read from the row that contains the clicked button.
                        TextView adres = vi.FindViewById<TextView>(Resource.Id.zlecenieAdresDupa);

                        geoUri = Android.Net.Uri.Parse("geo:0,0?q=" + adres.Text);

                        var mapIntent = new Intent(Intent.ActionView, geoUri);
                        mapIntent.SetFlags(ActivityFlags.ClearTop);
                        context.StartActivity(mapIntent);
                    }
                    catch (Exception ex)
                    {

                    }
                    break;
                // Same dialer behaviour as in MyInlineEventsAdapter: the number is filled in but
                // not dialed.
                case Resource.Id.call:
                    var vi1 = (View)v.Parent;

                    TextView number = vi1.FindViewById<TextView>(Resource.Id.zlecenieTelefon);

                    var callIntent = new Intent(Android.Content.Intent.ActionView);
                    callIntent.SetFlags(ActivityFlags.ClearTop);
                    var uri = "tel:" + number.Text;
                    callIntent.SetData(Android.Net.Uri.Parse(uri));
                    context.StartActivity(callIntent);
                    break; 
            }
        }

       

        public override MobileStorage this[int index]
        {
            get { return items[index]; }
        }

        public override int Count
        {
            get { return items.Count; }
        }

    }

    /// <summary>
    /// Shows products with name and price, quantity, stock and EAN, plus a button that downloads
    /// and shows the product picture. Two constructor flags decide which quantity fields appear.
    /// </summary>
    class StorageProductList : BaseAdapter<StorageProductsAdapter>, View.IOnClickListener
    {
        List<StorageProductsAdapter> items;
        Activity context;
        /// <summary>
        /// Set only in the constructor. When false, the stock figure is hidden or shown alone,
        /// depending on ile.
        /// </summary>
        bool magazyn;
        bool ile;

        /// <summary>
        /// Both flags default to true, and then the row shows the quantity followed by "/stock".
        /// </summary>
        public StorageProductList(Activity context, List<StorageProductsAdapter> items, bool stanmagazyn =  true,bool ile = true) : base()
        {
            this.context = context;
            this.items = items;
            this.ile = ile;
            this.magazyn = stanmagazyn;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            var item = items[position];
            View view = convertView;

            Typeface tf = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Roboto-Medium.ttf");

            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.zlecenie_list_item3, null);

            // Name and price go on two lines. The price uses the current culture's formatting,
            // after the cena resource label.
            string nazwa = item.nazwa + System.Environment.NewLine +
                context.Resources.GetString(Resource.String.cena) + item.cena.ToString();

            string imageurls = item.imageURL;

            string eans = item.ean;

            

            view.FindViewById<TextView>(Resource.Id.productsID).Text = item.productID.ToString();
            view.FindViewById<TextView>(Resource.Id.productTxt).Text = nazwa;
            view.FindViewById<TextView>(Resource.Id.productTxt).SetTypeface(tf, TypefaceStyle.Normal);
            // The picture URL is stored in the row so the image button's click can find it.
            view.FindViewById<TextView>(Resource.Id.PortalCenterUrl).Text = imageurls;
            
            // The flags never change after construction, so a view recycled within this adapter
            // already has the same visibility. With magazyn false and ile true, the stock field is
            // hidden. With both false, the quantity is hidden and the stock shows without the
            // slash. Otherwise, for example with quantity 3 and stock 10, the row shows "3" and
            // "/10".
            if (magazyn == false && ile)
            {
                view.FindViewById<TextView>(Resource.Id.productAmountMax).Visibility = Android.Views.ViewStates.Gone;
                
            }

            if(magazyn == false && ile == false)
            {
                view.FindViewById<TextView>(Resource.Id.productAmount).Visibility = ViewStates.Gone;
                view.FindViewById<TextView>(Resource.Id.productAmountMax).Text = item.iloscNaMagazynie.ToString();
            }
            else
            {
                view.FindViewById<TextView>(Resource.Id.productAmountMax).Text = "/" + item.iloscNaMagazynie.ToString();
            }
            view.FindViewById<TextView>(Resource.Id.productAmountMax).SetTypeface(tf, TypefaceStyle.Normal);
            view.FindViewById<TextView>(Resource.Id.ean).Text = eans;
            view.FindViewById<TextView>(Resource.Id.productAmount).Text = item.ilosc.ToString();
            // A null EAN shows as an empty string.
            view.FindViewById<TextView>(Resource.Id.DataUsera).Text = item.ean == null ? "" : item.ean+"";
            view.FindViewById<TextView>(Resource.Id.productAmount).SetTypeface(tf, TypefaceStyle.Normal);
            view.FindViewById<ImageButton>(Resource.Id.imageproduct).SetOnClickListener(this);

            // Rows without a picture URL hide the button but keep its space; rows with one show
            // it, also in a recycled view.
            if (imageurls == null || imageurls == "")
            {
                view.FindViewById<ImageButton>(Resource.Id.imageproduct).Visibility = ViewStates.Invisible;
            }
            else
            {
                view.FindViewById<ImageButton>(Resource.Id.imageproduct).Visibility = ViewStates.Visible;
            }
            
            return view;
        }

        /// <summary>
        /// async void is required by the listener signature. Exceptions from the awaited download
        /// are caught by the surrounding try.
        /// </summary>
        public async void OnClick(View v)
        {
            switch (v.Id)
            {
               

                case Resource.Id.imageproduct:

                    // The dialog stays up while the picture downloads off the UI thread; the
                    // picture is set back on the UI thread.
                    ProgressDialog progress = new ProgressDialog(this.context, AlertDialog.ThemeTraditional);
                    try
                    {
                        progress.SetTitle("");
                        // The dialog cannot be cancelled, so it stays until one of the Dismiss
                        // calls below.
                        progress.SetMessage(context.Resources.GetString(Resource.String.szukampic));
                        progress.SetCancelable(false);
                        progress.Show();


                        // The row holding the clicked button also holds the picture URL in
                        // PortalCenterUrl.
                        var vi = (View)v.Parent;

                        Dialog dialog = new Dialog(this.context);

                        TextView imageURL = vi.FindViewById<TextView>(Resource.Id.PortalCenterUrl);

                        if (imageURL.Text != null && imageURL.Text != "")
                        {
                            dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
                            dialog.SetContentView(Resource.Layout.popupproduct);

                            string adres = imageURL.Text;
                            // A null bitmap, from empty or undecodable data, leaves the dialog's
                            // image view empty.
                            var imageBitmap = await Task.Run(() => GetImageBitmapFromUrl(adres));
                            dialog.FindViewById<ImageView>(Resource.Id.picexit).SetImageBitmap(imageBitmap);
                            progress.Dismiss();

                            dialog.Show();
                        }
                        else
                        {
                            progress.Dismiss();
                            Toast.MakeText(this.context, "No picture!", ToastLength.Long).Show();
                        }
                    }
                    catch (Exception ex)
                    {
                        int line = new System.Diagnostics.StackTrace(ex, true).GetFrame(0).GetFileLineNumber();
                        string error = ex.Message + "\n numer lini:" + line;
                        
                        // Dismissing the progress dialog here keeps a failed download from leaving
                        // it on screen.
                        progress.Dismiss();
                    }

                break;
            }
        }

       

        public override StorageProductsAdapter this[int index]
        {
            get { return items[index]; }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public void mniej()
        {
        }

        public void wiecej()
        {
        }

        /// <summary>
        /// Downloads synchronously, so the caller runs it off the UI thread. Empty data gives null,
        /// and so does data that BitmapFactory cannot decode; network errors throw to the caller.
        /// </summary>
        private Bitmap GetImageBitmapFromUrl(string url)
        {
            Bitmap imageBitmap = null;

            // DownloadData blocks until the whole response has arrived.
            using (var webClient = new System.Net.WebClient())
            {
                var imageBytes = webClient.DownloadData(url);
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                }
            }

            return imageBitmap;
        }


    }

    public partial class uwagiAdapter : BaseAdapter<Klasy.Baza.Uwagi>, View.IOnClickListener
    {
        /// <summary>
        /// Notes bound to rows. Delete buttons are enabled by comparing each note's serwisantID
        /// with the technician id read from preferences.
        /// </summary>
        List<Klasy.Baza.Uwagi> items;
        /// <summary>
        /// History mode hides the delete button on every row.
        /// </summary>
        bool history;
        Activity context;
        int firmaid;
        int serwisantid;

        public uwagiAdapter(Activity context, List<Klasy.Baza.Uwagi> items,bool history = false)
        {
            this.context = context;
            this.items = items;
            this.history = history;

            // Both ids are read once, from the "Fieldworker" preferences, when the adapter is
            // built. A missing key gives 0.
            ISharedPreferences pref = Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);

             firmaid = pref.GetInt("firmaid", 0);
             serwisantid = pref.GetInt("serwisantid", 0);

        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            try
            {
                Klasy.Baza.Uwagi item = items[position];
                View view = convertView;

                Typeface tf = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Roboto-Medium.ttf");


                if (view == null) // no view to re-use, create new
                    view = context.LayoutInflater.Inflate(Resource.Layout.uwagi_item, null);

                // The note's guid is kept in the row because OnClick uses it to find the note in
                // the database.
                view.FindViewById<TextView>(Resource.Id.uwagaGuidTextView).Text = item.uwagiGuid;
                view.FindViewById<TextView>(Resource.Id.uwagajedentekst).Text = item.uwagiText;

                // The first line holds the date and time in the current culture's short patterns,
                // and the second holds the technician's name.
                view.FindViewById<TextView>(Resource.Id.uwagadata).Text = item.data.ToString("d") + " " + item.data.ToString("t") + "\n" + item.serwisant;

                view.FindViewById<TextView>(Resource.Id.uwagajedentekst).SetTypeface(tf, TypefaceStyle.Bold);

                // The listener is set on every bind, whether or not the button ends up visible.
                view.FindViewById<ImageButton>(Resource.Id.deleteUwaga).SetOnClickListener(this);

                // Delete is offered only for the current technician's own notes, and never in
                // history mode; a recycled row shows it again for a note that can be deleted.
                if (item.serwisantID != serwisantid || history)
                {
                    view.FindViewById<ImageButton>(Resource.Id.deleteUwaga).Visibility = ViewStates.Gone;
                }
                else
                {
                    view.FindViewById<ImageButton>(Resource.Id.deleteUwaga).Visibility = ViewStates.Visible;
                }

                return view;

            }
            catch (Exception ex)
            {
                string blad = ex.Message;
                return null;
            }
        }

        public override Klasy.Baza.Uwagi this[int index]
        {
            get { return items[index]; }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// The row's delete button: the note is flagged deleted and stamped, so that it travels
        /// with the job that way, and the notes screen reloads its list.
        /// </summary>
        public void OnClick(View v)
        {
            if (v.Id != Resource.Id.deleteUwaga)
                return;
            // The guid comes from the row that contains the clicked delete button.
            string guid = ((View)v.Parent).FindViewById<TextView>(Resource.Id.uwagaGuidTextView).Text;
            lock (DbSynchro.SyncObject)
            {
                // If no note has this guid, nothing is changed, and the list is still reloaded
                // afterwards. The reload casts the adapter's activity to Uwagi, so the adapter
                // must be created by that screen.
                Klasy.Baza.Uwagi uwaga = DbSynchro.db.Table<Klasy.Baza.Uwagi>().Where(u => u.uwagiGuid == guid).FirstOrDefault();
                if (uwaga != null)
                {
                    // The note stays in the table, marked deleted and stamped with the
                    // modification time.
                    uwaga.deleted = true;
                    uwaga.modified = DateTime.Now;
                    DbSynchro.db.Update(uwaga);
                }
            }
            ((Uwagi)context).ladujUwagi();
        }
    }

    /// <summary>
    /// Lists the devices on a job, storing each device's id in the row beside its name.
    /// </summary>
    public class AdapterUrzadzenia : BaseAdapter<UrzadzenieZlecenie>
    {
        List<UrzadzenieZlecenie> items;
        Activity context;

        public AdapterUrzadzenia(Activity context, List<UrzadzenieZlecenie> items) : base()
        {
            this.context = context;
            this.items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            UrzadzenieZlecenie item = items[position];
            View view = convertView;

            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.RachunekProduktListItem, null);

            Typeface tf = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, 
                "fonts/Roboto-Medium.ttf");


            // Code holding the row can recover the device id from this text.
            view.FindViewById<TextView>(Resource.Id.hiddenId).Text = item.urzadzenieZlecenieID.ToString();
            view.FindViewById<TextView>(Resource.Id.rachunekItem).Text = item.nazwa;
            view.FindViewById<TextView>(Resource.Id.rachunekItem).SetTypeface(tf, TypefaceStyle.Normal);

            return view;
        }


        public override int Count
        {
            get { return items.Count; }
        }

        public override UrzadzenieZlecenie this[int index]
        {
            get { return items[index]; }
        }


    }

    /// <summary>
    /// Binds the extra fields of a device: name, description, value and ids, all written as text
    /// into the dynamicitem layout.
    /// </summary>
    public class AdapterPolaDodatkowe : BaseAdapter<urzadzeniePolaDodatkowe>
    {
        List<urzadzeniePolaDodatkowe> items;
        Activity context;

        public AdapterPolaDodatkowe(Activity context, List<urzadzeniePolaDodatkowe> items) : base()
        {
            this.context = context;
            this.items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// These record the arguments of the latest GetView call and are overwritten on every call.
        /// </summary>
        int lastPosition;
        View lastConvertView;
        ViewGroup lastParent;


        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            lastPosition = position;
            this.lastConvertView = convertView;
            this.lastParent = parent;

            urzadzeniePolaDodatkowe item = items[position];
            View view = convertView;
            Typeface tf = Typeface.CreateFromAsset(Android.App.Application.Context.Assets,
                "fonts/Roboto-Medium.ttf");

            DisplayMetrics metrics = parent.Resources.DisplayMetrics;

            int widthDp = (int)(metrics.WidthPixels / parent.Resources.DisplayMetrics.Density);
            int heightDp = (int)(metrics.HeightPixels / parent.Resources.DisplayMetrics.Density);

            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.dynamicitem, null);

            view.FindViewById<TextView>(Resource.Id.DynamicFieldName).Text = item.nazwa;
            view.FindViewById<TextView>(Resource.Id.DynamicFieldDesc).Text = item.opis;
            // The editable flag and the ids are written as strings so code reading the row can
            // recover them.
            view.FindViewById<TextView>(Resource.Id.editField).Text = item.edytowalne+"";
            view.FindViewById<TextView>(Resource.Id.RachunekUrzadzenieId).Text = item.urzadzenieZlecenieID +"";
            view.FindViewById<TextView>(Resource.Id.polefieldid).Text = item.poleId +"";
            // The field's current value is shown as stored.
            view.FindViewById<TextView>(Resource.Id.FieldValue).Text = item.wartosc; 

            view.FindViewById<TextView>(Resource.Id.DynamicFieldDesc).SetTypeface(tf, TypefaceStyle.Bold);
            view.FindViewById<TextView>(Resource.Id.DynamicFieldName).SetTypeface(tf, TypefaceStyle.Bold);

            return view;
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override urzadzeniePolaDodatkowe this[int index]
        {
            get { return items[index]; }
        }
    }

    /// <summary>
    /// Lists costs with name, description and amount. Its delete button asks for confirmation and
    /// then removes the cost from the database.
    /// </summary>
    public class adapterCosts : BaseAdapter<Costs>, View.IOnClickListener
    {
        List<Costs> items;
        Activity context;

        public adapterCosts(Activity context, List<Costs> items) : base()
        {
            this.context = context;
            this.items = items;
        }


        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            Costs item = items[position];
            View view = convertView;

            Typeface tf = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/Roboto-Medium.ttf");


            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.costlistitem, null);

            // OnClick parses this id back with int.Parse, which works because the text came from
            // CostsID.ToString.
            view.FindViewById<TextView>(Resource.Id.costid).Text = item.CostsID.ToString();
            view.FindViewById<TextView>(Resource.Id.costnazwa).Text = item.nazwa;
            view.FindViewById<TextView>(Resource.Id.costopis).Text = item.opis;
            view.FindViewById<TextView>(Resource.Id.costkwota).Text = item.kwota + "";
          
            view.FindViewById<TextView>(Resource.Id.costid).SetTypeface(tf, TypefaceStyle.Bold);
            view.FindViewById<TextView>(Resource.Id.costnazwa).SetTypeface(tf, TypefaceStyle.Bold);
            view.FindViewById<TextView>(Resource.Id.costopis).SetTypeface(tf, TypefaceStyle.Normal);

            // Every row's delete button shares this adapter as its listener.
            view.FindViewById<ImageButton>(Resource.Id.deletecost).SetOnClickListener(this);

            return view;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Costs this[int index]
        {
            get
            {
                return items[index];
            }
        }

        public override int Count
        {
            get
            {
                return items.Count;
            }
        }

        public void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.deletecost:
                    // Nothing is deleted until the user presses the positive button.
                    var alert = new AlertDialog.Builder(this.context);
                    alert.SetTitle(this.context.Resources.GetString(Resource.String.usuwaniekosztu));
                    alert.SetMessage("Usunąc koszt?");
                    alert.SetPositiveButton("Usuń", (c, ev) =>
                    {
                        var vi = (View)v.Parent;
                        // The id comes from the row that holds the pressed button. v is the button
                        // captured when the dialog opened.
                        int costid = int.Parse(vi.FindViewById<TextView>(Resource.Id.costid).Text);

                        // This placeholder is replaced by the query result, which is null when no
                        // cost has that id.
                        Costs costAktua = new Costs();

                        lock (DbSynchro.SyncObject)
                        {
                            costAktua = DbSynchro.db.Table<Costs>().Where(c => c.CostsID == costid).FirstOrDefault();
                        }

                        // A cost that is already gone is skipped, and the list is not reloaded in
                        // that case.
                        if (costAktua != null)
                        {
                            lock (DbSynchro.SyncObject)
                            {
                                DbSynchro.db.Delete(costAktua);
                            }

                            // The reload is a static call on CostsActivity, so it does not depend
                            // on which activity owns this adapter.
                            CostsActivity.ladujKoszty();
                        }
                    });
                    alert.Show();
                    break;
            }
        }
    }
}
