/*
 * Draws the note as a plain bitmap page. It holds a header of the kind and number, the job number,
 * the customer and the address, then one line per job line with its quantity, the weight, and the
 * weight photo and signature when their files decode. The page height is worked out from the same
 * rows and pictures that are drawn, so everything fits. The page is saved as PNG and a marker file
 * naming it is written before the bitmap goes to the print system. The notification class finds
 * the page through Folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Graphics;
using AndroidX.Print;
using FW_Android.Activities;
using FW_Android.Klasy.Baza;

namespace FW_Android.Klasy.ClassHelpers
{
    /// <summary>
    /// Prints the external goods receipt (PZ) or issue (WZ) note of the job the job screen closes
    /// (Zlecenie.GlowneZlecenieLocal with its lines, note, weight, weight photo and signature): the
    /// page is kept as nazwaPlik in ExternalStorage/FormWork/WL_&lt;firma&gt;, marked printed by
    /// ZAD_&lt;id&gt;_pzOut / _wzOut beside it, and sent to the printer.
    /// </summary>
    public class WydrukPrzyjeciaWydania
    {
        /// <summary>
        /// NotificationManagerWidok opens the saved page from this same folder, so changing the
        /// path moves both.
        /// </summary>
        public static Java.IO.File Folder(int firmaid) =>
            new Java.IO.File(System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "FormWork", "WL_" + firmaid));

        /// <summary>The print job's name, or null when the phone cannot print.</summary>
        public string DrukujPZzewn(Context kontekst, string nazwaPlik, string id, int firmaid)
        {
            // A note stored for the job supplies pzID; without one, the job's own pzwzPZ is
            // printed.
            return Drukuj(kontekst, "PZ", Zlecenie.PrzyjecieWydanieZewnetrzny?.pzID ?? Zlecenie.GlowneZlecenieLocal.pzwzPZ, nazwaPlik, id, firmaid, "pzOut");
        }

        public string DrukujWZzewn(Context kontekst, string nazwaPlik, string id, int firmaid)
        {
            return Drukuj(kontekst, "WZ", Zlecenie.PrzyjecieWydanieZewnetrzny?.wzID ?? Zlecenie.GlowneZlecenieLocal.pzwzWZ, nazwaPlik, id, firmaid, "wzOut");
        }

        string Drukuj(Context kontekst, string rodzaj, int numer, string nazwaPlik, string id, int firmaid, string sufiks)
        {
            // This returns before anything is drawn or written, so a phone that cannot print gets
            // no page and no marker file.
            if (!PrintHelper.SystemSupportsPrint())
                return null;

            Zlecenia zlecenie = Zlecenie.GlowneZlecenieLocal;
            var wiersze = new List<string> { rodzaj + " " + numer, zlecenie.numerZlecenia, zlecenie.nazwaFirmy, zlecenie.ulica + ", " + zlecenie.kod + " " + zlecenie.miasto };
            foreach (ZlecenieTowary pozycja in Zlecenie.ListaPozycjiZlecenia)
                wiersze.Add(pozycja.Nazwa + "  " + pozycja.Ilosc);
            wiersze.Add("Waga: " + Zlecenie.ZlecenieWagaPobrana);

            var obrazy = new[] { Zlecenie.WagaObrazPobrany, Zlecenie.SignatureWPobrany }
                .Where(u => u != null && System.IO.File.Exists(u.Path))
                .Select(u => BitmapFactory.DecodeFile(u.Path))
                .Where(b => b != null).ToList();

            // The height is a 40 margin, plus 30 per text row, plus each picture's height plus 10.
            // For example, 6 rows and one 200-pixel photo give 40+180+210 = 430 pixels, matching
            // how y advances below.
            Bitmap strona = Bitmap.CreateBitmap(600, 40 + wiersze.Count * 30 + obrazy.Sum(b => b.Height + 10), Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(strona);
            canvas.DrawColor(Color.White);
            Paint paint = new Paint { Color = Color.Black, TextSize = 20 };
            float y = 30;
            foreach (string wiersz in wiersze)
            {
                // A null field, such as a missing street, draws as an empty line but still takes
                // its 30 pixels.
                canvas.DrawText(wiersz ?? "", 20, y, paint);
                y += 30;
            }
            foreach (Bitmap obraz in obrazy)
            {
                canvas.DrawBitmap(obraz, 20, y, paint);
                y += obraz.Height + 10;
            }

            Java.IO.File folder = Folder(firmaid);
            // Mkdirs comes first because File.Create fails when the folder is missing; an existing
            // page of the same name is overwritten.
            folder.Mkdirs();
            using (var plik = System.IO.File.Create(new Java.IO.File(folder, nazwaPlik).AbsolutePath))
                strona.Compress(Bitmap.CompressFormat.Png, 100, plik);
            // The marker is named ZAD_<id>_pzOut or ZAD_<id>_wzOut and its text is the page's file
            // name. For example, id "17" on a PZ writes ZAD_17_pzOut.
            System.IO.File.WriteAllText(new Java.IO.File(folder, "ZAD_" + id + "_" + sufiks).AbsolutePath, nazwaPlik);

            new PrintHelper(kontekst) { ScaleMode = PrintHelper.ScaleModeFit }.PrintBitmap(nazwaPlik, strona);
            return nazwaPlik;
        }
    }
}
