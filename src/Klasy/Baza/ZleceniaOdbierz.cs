/*
 * Incoming form of a job. It has most of the scalar fields of the stored Zlecenia but not its
 * local id or several of its closing and customer fields. It adds nested lists of checklist items,
 * device links, extra device fields and alerts, which Zlecenia has no properties for. It carries
 * no SQLite attributes.
 */
using System.Collections.Generic;

namespace FW_Android.Klasy.Baza
{
    public class ZleceniaOdbierz
    {
        public int FirmaID { get; set; }
        public int zlecenieID { get; set; }
        
        public string nazwaFirmy { get; set; }
        public string ulica { get; set; }
        public string kod { get; set; }
        public string miasto { get; set; }
        public string osoba { get; set; }
        public string telefon { get; set; }
        /// <summary>
        /// data, dataDo and modified are strings, as in Zlecenia, so any date parsing happens
        /// wherever they are read.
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
        /// DefaultValue(false) matches the bool default, so these three flags start false either
        /// way.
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
        public List<CheckList> checkList { get; set; }
        public List<UrzadzenieZlecenie> urzadzenieZlecenie { get; set; }
        public List<urzadzeniePolaDodatkowe> urzadzeniePolaDodatkowe { get; set; }

        public int lokalizacjaID { get; set; }

        public string rodzaj { get; set; }

        public string lat { get; set; }
        public string lng { get; set; }

        public string locationDescryption { get; set; }
        public bool tasksOpened { get; set; }
        /// <summary>
        /// Nullable, like mechanikID, so a missing value stays null instead of becoming 0.
        /// </summary>
        public int? paymentMethodID { get; set; }
        public List<jobsMobileAlerts> jobAlerts { get; set; }

         public bool additional { get; set; }

        public int typDokumentu { get; set; }
        public int sposobnaliczaniaWartosci { get; set; }
        public double rabat { get; set; }
        public int? mechanikID { get; set; }
    }
}
