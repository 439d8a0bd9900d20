using System;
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

        /// <summary>
        /// Closing of the job: the kind of document (EdycjaPrzyjecieWZ_typDokumentu), how line
        /// values are counted (EdycjaPrzyjecieWZ_sposobNaliczaniaWartosci), the discount (a
        /// negative one as it stands, a positive one in percent) and the mechanic, from the server.
        /// </summary>
        public int typDokumentu { get; set; }
        public int sposobnaliczaniaWartosci { get; set; }
        public double rabat { get; set; }
        public int? mechanikID { get; set; }
        public DateTime? dataZakonczenia { get; set; }
        /// <summary>
        /// PZ/WZ document of the job and the weight of the goods taken.
        /// </summary>
        public int pzwzID { get; set; }
        public int pzwzPZ { get; set; }
        public int pzwzWZ { get; set; }
        public decimal waga { get; set; }
        public string adresEtykiety { get; set; }
        public int magazynID { get; set; }
        [Ignore]
        public Magazyn magazynData { get; set; } = new Magazyn();
        public int typStanowiskaUzytkownika { get; set; }
        /// <summary>
        /// Helpers who did the job with the technician, comma separated.
        /// </summary>
        public string imieNazwiskoPomocnika { get; set; }

        /// <summary>
        /// The customer chosen on the job and the people kept with it.
        /// </summary>
        public int? odbiorcaID { get; set; }
        [Ignore]
        public Klient odbiorcaData { get; set; }
        public int? HandlowiecID { get; set; }
        public int? SpecjalistaID { get; set; }
        [Ignore]
        public UserCache userHandlowiecData { get; set; }
        [Ignore]
        public UserCache userspecData { get; set; }
        [Ignore]
        public UserCache glownyAutorIDUzytkownikData { get; set; }
        [Ignore]
        public UserCache domyslnyAutorUzytkownika { get; set; }
        /// <summary>
        /// State of the customer choice: -3 choosing, -1 customer set, -2 cleared. Not the
        /// company (FirmaID), neither stored nor sent.
        /// </summary>
        [Ignore, Newtonsoft.Json.JsonIgnore]
        public int firmaID { get; set; }
    }
}
