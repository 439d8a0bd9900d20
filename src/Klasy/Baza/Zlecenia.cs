using SQLite;

namespace FW_Android.Klasy.Baza
{
    /// <summary>
    /// Locally stored job. id is the local SQLite key, and zlecenieID is the job number shared with
    /// the server. The two are independent.
    /// </summary>
    public class Zlecenia
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int FirmaID { get; set; }
        public int zlecenieID { get; set; }
        public string nazwaFirmy { get; set; }
        public string ulica { get; set; }
        public string kod { get; set; }
        public string miasto { get; set; }
        public string osoba { get; set; }
        public string telefon { get; set; }
        /// <summary>
        /// Dates and modified are kept as text. Sorting or comparing them depends on the string
        /// format the server sends.
        /// </summary>
        public string data { get; set; }
        public string dataDo { get; set; }
        public string opis { get; set; }
        public int serwisantID { get; set; }
        public int status { get; set; }
        public string uwagkiKlienta { get; set; }
        public string uwagiSerwisanta { get; set; }
        public string pobranaKwota { get; set; }
        /// <summary>
        /// These DefaultValue attributes do not initialise anything. The bools start false because
        /// of the language default.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool wyslijRaport { get; set; }
        [System.ComponentModel.DefaultValue(false)]
        public bool wystawFV { get; set; }
        [System.ComponentModel.DefaultValue(false)]
        public bool przelew { get; set; }
        public string modified { get; set; }
        public string guid { get; set; }
        public int sumaKontrolna { get; set; }

        public string numerZlecenia { get; set; }
        public int lokalizacjaID { get; set; }
        /// <summary>
        /// kilometry, positive, receipt and mail have no counterpart in ZleceniaOdbierz. They need
        /// to be set separately when a downloaded job is copied in.
        /// </summary>
        public decimal kilometry { get; set; }
        public bool positive { get; set; }
        public string rodzaj { get; set; }

        public string lat { get; set; }
        public string lng { get; set; }

        public string locationDescryption { get; set; }
        public bool tasksOpened { get; set; }
        /// <summary>
        /// Nullable. null means no payment method has been chosen, which is different from an id of
        /// 0.
        /// </summary>
        public int? paymentMethodID { get; set; }
        public bool receipt { get; set; }
        public string mail { get; set; }
        public bool additional { get; set; }
    }
}
