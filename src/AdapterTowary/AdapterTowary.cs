/*
 * Shows a list of TowaryWidok items as list rows and handles clicks in those rows. GetView fills
 * each row's text views from an item, including the item id and picture address that OnClick later
 * reads back from the same row. Clicks with the odjac or minus id change the count shown in the
 * row and copy it into the matching item in the shared list. A click on the picture button
 * downloads the image from the row's address on a worker thread and shows it in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using FW_Android.Klasy.Baza;
using Environment = System.Environment;
using Activity = Android.App.Activity;

namespace FW_Android.AdapterTowary
{
    /// <summary>
    /// The adapter is also the click listener, so a single OnClick handles every registered button
    /// and tells them apart by view id.
    /// </summary>
    public class AdapterTowary : BaseAdapter<TowaryWidok>, View.IOnClickListener
    {
        /// <summary>
        /// This is the list passed to the constructor, and OnClick changes the ile of its items in
        /// place.
        /// </summary>
        List<TowaryWidok> items;

        Activity context;

        public AdapterTowary(Activity context, List<TowaryWidok> items) : base()
        {
            this.context = context;
            this.items = items;
        }

        /// <summary>
        /// The row id is just the position, so it does not follow an item if the list is reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            View view = convertView;
            // The font is loaded from the app assets on every GetView call and applied to the name
            // and count views.
            Typeface typeface = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/Roboto-Medium.ttf");
         
            if (view == null) 
            {
                // A new row is inflated only when there is no recycled view, and every field below
                // is set again so a recycled row shows nothing left over from its old item.
                view = context.LayoutInflater.Inflate(Resource.Layout.zamowienieCZytaj, null);
            }

            string nazwa = item.nazwa;
            string imgUrl = item.imgUrl;
            string kod = item.kod;
            // OnClick reads this id text back to find which item in the list the row belongs to.
            view.FindViewById<TextView>(Resource.Id.tv_Twoar_Id).Text = item.twoarID.ToString();
            view.FindViewById<TextView>(Resource.Id.tv_zamownienie_nazwa).Text = nazwa + Environment.NewLine + item.kod;
            view.FindViewById<TextView>(Resource.Id.tv_zamownienie_nazwa).SetTypeface(typeface, TypefaceStyle.Normal);
            // OnClick reads the picture address back from this text view rather than from the
            // item.
            view.FindViewById<TextView>(Resource.Id.tv_towary_img).Text = imgUrl;
            view.FindViewById<TextView>(Resource.Id.tv_towary_Code).Text = kod;
            view.FindViewById<TextView>(Resource.Id.tv_Towr_ile).Text = item.ile.ToString();
            view.FindViewById<TextView>(Resource.Id.tv_Towr_ean).Text = item.ean == null ? "" : item.ean.ToString();
            view.FindViewById<TextView>(Resource.Id.tv_Towr_ile).SetTypeface(typeface, TypefaceStyle.Normal);


            view.FindViewById<ImageButton>(Resource.Id.fb_towary_img).SetOnClickListener(this);

            // A row with no picture address hides its picture button but keeps its space in the
            // layout; a row with one shows it, also in a recycled view.
            if (imgUrl == null || imgUrl == "")
            {
                view.FindViewById<ImageButton>(Resource.Id.fb_towary_img).Visibility = ViewStates.Invisible;
            }
            else
            {
                view.FindViewById<ImageButton>(Resource.Id.fb_towary_img).Visibility = ViewStates.Visible;
            }
            return view;
        }

      
        /// <summary>
        /// Because this is async void, an exception thrown in the odjac or minus branch, or before
        /// the try, is not caught here and leaves the method.
        /// </summary>
        public async void OnClick(View v)
        {
        
                switch (v.Id)
                {

                    case Resource.Id.odjac:
                        var parent = (View)v.Parent;
                        // This parses the row's count as a decimal and writes it back one higher,
                        // for example from 3 to 4.
                        parent.FindViewById<EditText>(Resource.Id.tv_Towr_ile).Text =
                    (Decimal.Parse(parent.FindViewById<EditText>(Resource.Id.tv_Towr_ile).Text) + 1).ToString();
                        // The item whose twoarID matches the row's id text gets the new count
                        // text. First throws if no item matches.
                        var item2 = items.Where(i => i.twoarID == int.Parse(parent.FindViewById<TextView>(Resource.Id.tv_Twoar_Id).Text)).First();
                        item2.ile = parent.FindViewById<TextView>(Resource.Id.tv_Towr_ile).Text;

                    break;


                    case Resource.Id.minus:
                        var parent2 = (View)v.Parent;
                        // The check compares the text itself with "0", so the count goes down by
                        // one, for example from 1 to 0, and after that further clicks do nothing.
                        if (parent2.FindViewById<EditText>(Resource.Id.tv_Towr_ile).Text != "0")
                        {
                            parent2.FindViewById<EditText>(Resource.Id.tv_Towr_ile).Text =
                        (Decimal.Parse(parent2.FindViewById<EditText>(Resource.Id.tv_Towr_ile).Text) - 1).ToString();
                            var item3 = items.Where(i => i.twoarID == int.Parse(parent2.FindViewById<TextView>(Resource.Id.tv_Twoar_Id).Text))
                                .First();
                            item3.ile = parent2.FindViewById<TextView>(Resource.Id.tv_Towr_ile).Text;
                        }

                    break;


            case Resource.Id.fb_towary_img:

              
                        // The progress dialog is created before the try so that the catch block
                        // can dismiss it.
                        var progressDialog = new ProgressDialog(context, AlertDialog.ThemeTraditional);
           
            try
            {
                       
               
                progressDialog.SetTitle("");
                progressDialog.SetMessage(context.Resources.GetString(Resource.String.loadingImage));
                progressDialog.SetCancelable(false);
                progressDialog.Show();

         
            var parent3                 = (View) v.Parent;
            var dialog                  = new Dialog(context);
           
            TextView tv_towary_img      = parent3.FindViewById<TextView>(Resource.Id.tv_towary_img);
         


            // An empty address dismisses the progress dialog and shows a toast instead of opening
            // the picture dialog.
            if(tv_towary_img.Text != null && tv_towary_img.Text !="")
            {

            // The no-title feature must be requested before SetContentView, or Android throws.
            dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            dialog.SetContentView(Resource.Layout.zwijPiktogram);

            // The download runs off the UI thread while the progress dialog shows; the dialog's
            // views are set back on the UI thread.
            string adres = tv_towary_img.Text;
            var imageBitmap = await Task.Run(() => GetImageBitmapFromUrl(adres));
            
                        dialog.FindViewById<ImageView>(Resource.Id.item_img).SetImageBitmap(imageBitmap);
                
                        progressDialog.Dismiss();
                        dialog.Show();
                }
            else
            {
                progressDialog.Dismiss();
                Toast.MakeText(context,"No picture!",ToastLength.Long).Show();
            }
            }
            catch (Exception e)
            {
                // This takes the line number from the first stack frame. It is 0 when no debug
                // symbols are available.
                StackTrace st  = new StackTrace(e, true);
                var frame      = st.GetFrame(0);
                var   line     = frame.GetFileLineNumber();

                string error = e.Message + "\n numer lini:" + line.ToString();

                // Dismissing here keeps a failed download or decode from leaving the
                // non-cancelable progress dialog on screen.
                progressDialog.Dismiss();
            }
                break;
        }
              
        }


        public override int Count
        {
            get { return items.Count; }
        }

        public override TowaryWidok this[int index]
        {
            get { return items[index]; }
        }

        public void mniej()
        {

        }

        public void wiecej()
        {

        }

        /// <summary>
        /// DownloadData blocks, which is why OnClick calls this through Task.Run. The result is
        /// null for an empty response and also when BitmapFactory cannot decode the bytes.
        /// </summary>
        Bitmap GetImageBitmapFromUrl(string url)
        { 

            Bitmap imageBitmap = null;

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
}
