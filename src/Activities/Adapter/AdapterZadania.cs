/*
 * Shows checklist tasks as list rows, one per CheckList, and handles clicks on a row's description
 * or switch. A click looks the task up again in the database by the ID held in the row's
 * txtCheckListID text view. Every read and write takes the DbSynchro.SyncObject lock. A
 * description click opens a dialog that saves the technician's note. A switch click either starts
 * the camera for a task that needs a picture or stores the switch state as the done flag, and a
 * long click on the description shows a text of the row as a toast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using FW_Android.Klasy;
using FW_Android.Klasy.Baza;

namespace FW_Android.Activities.Adapter
{
    public class AdapterZadania : BaseAdapter<CheckList>
    {
        /// <summary>
        /// The caller's own list is kept rather than a copy, so any later edits the caller makes to
        /// it change which task each position maps to.
        /// </summary>
        List<CheckList> items;
        Activity context;
        /// <summary>
        /// Holds the path of the file most recently handed to the camera; each switch click on a
        /// picture task replaces it.
        /// </summary>
        internal Java.IO.File _file;
        Java.IO.File _dir;
        public AdapterZadania(Activity context, List<CheckList> items):base() 
        {
            this.context = context;
            this.items = items;
        }
        /// <summary>
        /// The ID is just the position, so IDs move whenever the list order changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// A recycled row has every field set again, so it never keeps another task's values. The
        /// Medium typeface is loaded from assets on each call.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            View view = convertView;
            if (view == null) 
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.ZadaniaAdapter, null);
            }
            Typeface roboto2 = Typeface.CreateFromAsset(global::Android.App.Application.Context.Assets, "fonts/Roboto-Medium.ttf");
            // OnClick parses this text back into the task ID, so it must stay a plain integer.
            view.FindViewById<TextView>(Resource.Id.txtCheckListID).Text = item.checkListID.ToString();
            view.FindViewById<TextView>(Resource.Id.txtZadanieOpis).Text = item.opis;
            view.FindViewById<TextView>(Resource.Id.txtZadanieTytul).Text = item.nazwa;
            // The switch is made neither clickable nor focusable here, so its Checked state only
            // mirrors the stored wykonane flag.
            view.FindViewById<Switch>(Resource.Id.switchZadanie).Clickable = false;
            view.FindViewById<Switch>(Resource.Id.switchZadanie).Focusable = false;
            view.FindViewById<Switch>(Resource.Id.switchZadanie).Checked = item.wykonane;
            view.FindViewById<TextView>(Resource.Id.txtZadanieTytul).SetTypeface(roboto2, Android.Graphics.TypefaceStyle.Normal);
            return view;
        }
        /// <summary>
        /// Dispatches on the clicked view's ID. The view must be a direct child of the row, because
        /// its Parent is searched for txtCheckListID.
        /// </summary>
        public void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.txtZadanieOpis:
                    View parent = (View)v.Parent;
                    // Int32.Parse throws FormatException if the text is not an integer, for
                    // example when it is empty.
                    int checkID = Int32.Parse(parent.FindViewById<TextView>(Resource.Id.txtCheckListID).Text);
                    AlertDialog.Builder alert = new AlertDialog.Builder(context);
                    alert.SetTitle("Dodatkowy opis");

                    var uwagi = new EditText(context);

                    CheckList zadanie = new CheckList();
                    lock (DbSynchro.SyncObject)
                    {
                        // SingleOrDefault returns null when no row has this ID and throws if two
                        // rows share it.
                        zadanie = DbSynchro.db.Table<CheckList>().Where(c => c.checkListID == checkID).SingleOrDefault();
                        
                    }
                    // A task no longer stored (a sync removed it) takes no note.
                    if (zadanie == null)
                        break;
                    // A task with no note yet opens with an empty box.
                    uwagi.Text = zadanie.opisSerwisanta == null ? "" : zadanie.opisSerwisanta;
                    alert.SetView(uwagi);

                    // Saving an empty text only shows a toast and stores nothing. Otherwise the
                    // note and modified time are set on the object read when the dialog opened,
                    // and that object is updated under the lock.
                    alert.SetPositiveButton("Zapisz", (c, e) =>
                    {
                        if (uwagi.Text.Length == 0) 
                        {
                            Toast.MakeText(context, "Wpisz opis", ToastLength.Long).Show();
                            return;
                        }
                        zadanie.opisSerwisanta = uwagi.Text;
                        zadanie.modified = DateTime.Now;
                        lock (DbSynchro.SyncObject)
                        {
                            DbSynchro.db.Update(zadanie);
                        }
                    });
                    
                    alert.SetNegativeButton("Anuluj", (c, e) => { });

                    alert.Show();
                    break;
                case Resource.Id.switchZadanie:
                    View parent1 = (View)v.Parent;
                    int checkID1 = Int32.Parse(parent1.FindViewById<TextView>(Resource.Id.txtCheckListID).Text);
                    CheckList zadanie1 = new CheckList();
                    lock (DbSynchro.SyncObject)
                    {
                        zadanie1 = DbSynchro.db.Table<CheckList>().Where(c => c.checkListID == checkID1).SingleOrDefault();

                    }
                    // A task that is no longer stored is skipped without any change.
                    if (zadanie1 != null)
                    {
                        // For a task flagged picture, wykonane is left alone and the camera is
                        // started instead. The update below still writes the task back unchanged.
                        if (zadanie1.picture)
                        {
                            // Photos go into a Fieldworker folder under the public Pictures
                            // directory, which is created on first use.
                            _dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures),"Fieldworker");
                            if (!_dir.Exists())
                            {
                                _dir.Mkdirs();
                            }

                            // The file name is built from the current date and time after
                            // DbSynchro.FileNameCheck has processed it.
                            _file = new Java.IO.File(_dir,string.Format("myPhoto_{0}.jpg",DbSynchro.FileNameCheck(DateTime.Now.ToString())));
                            var intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
                            // mobileCheckListID is sent both as an extra and as the request code,
                            // so the activity's result handler can tell which task the photo
                            // belongs to.
                            intent.PutExtra("mobileCheckListID", zadanie1.mobileCheckListID);
                            intent.PutExtra("file", _file.AbsolutePath);

                            System.GC.Collect();
                            // "output" is the MediaStore key that tells the camera app where to
                            // write the full-size image.
                            intent.PutExtra("output", Android.Net.Uri.FromFile(_file));
                            context.StartActivityForResult(intent, zadanie1.mobileCheckListID);
                        }
                        else
                        {
                            // The switch's current Checked state is copied into wykonane, and
                            // modified is stamped in both branches.
                            if (parent1.FindViewById<Switch>(Resource.Id.switchZadanie).Checked)
                            {
                                zadanie1.wykonane = true;
                                zadanie1.modified = DateTime.Now;
                            }
                            else
                            {
                                zadanie1.wykonane = false;
                                zadanie1.modified = DateTime.Now;
                            }
                           
                        }
                        lock (DbSynchro.SyncObject)
                        {
                            DbSynchro.db.Update(zadanie1);
                        }
                    }
                    break;

            }
        }
        /// <summary>
        /// Returns true for every view, so a long click is marked as handled even when nothing is
        /// shown.
        /// </summary>
        public bool OnLongClick(View v)
        {
            switch (v.Id) 
            {
                case Resource.Id.txtZadanieOpis:
                    View parent = (View)v.Parent;
                    // Reads txtZadaniaOpis_main from the clicked view's parent and shows its whole
                    // text in a long toast.
                    string opis = parent.FindViewById<TextView>(Resource.Id.txtZadaniaOpis_main).Text;
                    Toast.MakeText(context, opis, ToastLength.Long).Show();
                    break;
            }
            return true;

        }
       
        public override int Count => items.Count;

        public override CheckList this[int index]
        {
            get { return items[index]; }
        }
    }
}
