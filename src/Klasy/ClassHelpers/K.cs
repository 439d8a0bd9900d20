using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using FW_Android.Klasy.Baza;

namespace FW_Android.Klasy.ClassHelpers
{
    /// <summary>
    /// What the screens share: the logged-in user and the company's options (opcje), new local ids,
    /// the helper limit of the open job and the folder of the label documents.
    /// </summary>
    public static class K
    {
        public static readonly Opcje opcje = new Opcje();

        /// <summary>At most this many helpers do a job with the technician.</summary>
        public const int maksPomocnikow = 3;

        static int ostatnieID;

        public static string sciezkaDokumnetyAdresEtykiety =>
            Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "FormWork", "Etykiety");

        /// <summary>
        /// A new local id: the milliseconds of the clock, and always above the last one given.
        /// </summary>
        public static int generateID()
        {
            lock (opcje)
            {
                ostatnieID = Math.Max(ostatnieID + 1, (int)(DateTimeOffset.Now.ToUnixTimeMilliseconds() % 1000000000));
                return ostatnieID;
            }
        }

        /// <summary>
        /// True when the open job already has the most helpers it may have.
        /// </summary>
        public static bool czyPomoc()
        {
            string pomocnicy = opcje.zlecenie?.imieNazwiskoPomocnika;
            if (pomocnicy == null)
                return false;
            return pomocnicy.Split(',').Count(p => p.Trim() != "") >= maksPomocnikow;
        }
    }

    public class Opcje
    {
        /// <summary>The job open on the job screen.</summary>
        public Zlecenia zlecenie;

        /// <summary>The logged-in technician, from the preferences.</summary>
        public Uzytkownik user
        {
            get
            {
                ISharedPreferences prefs = Application.Context.GetSharedPreferences("Fieldworker", FileCreationMode.Private);
                return new Uzytkownik { ID = prefs.GetInt("serwisantid", 0), imieNazwisko = prefs.GetString("daneSerwisanta", "") };
            }
        }

        /// <summary>The company takes payments on the spot (the settings' oplataPokaz).</summary>
        public bool czyObslugujePobranie
        {
            get
            {
                lock (DbSynchro.SyncObject)
                    return DbSynchro.db.Table<ustawienia>().FirstOrDefault()?.oplataPokaz ?? false;
            }
        }
    }

    public class Uzytkownik
    {
        public int ID { get; set; }
        public string imieNazwisko { get; set; }

        public UserCache ToUserCache() => new UserCache { ID = ID, imieNazwisko = imieNazwisko };
    }
}
