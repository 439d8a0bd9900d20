/*
 * SQLite table of extra device field values. A row links a job, a job device, a field and a client
 * device through integer IDs, and holds the value, label, kind, editability and visibility. The
 * same type also appears in the sync payload and in the incoming job lists.
 */
using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    public class urzadzeniePolaDodatkowe
    {

        [PrimaryKey, AutoIncrement]
        public int urzadzniePolaID { get; set; }

        public int urzadzenieZlecenieID { get; set; }
        public int poleId { get; set; }

        public int urzadzeniaKlienciID { get; set; }
        public string wartosc { get; set; }
        public string nazwa { get; set; }
        public string opis { get; set; }
        public string rodzaj { get; set; }
        public bool edytowalne { get; set; }
        public DateTime modified { get; set; }
        public int zlecenieID { get; set; }
        /// <summary>
        /// The attribute only records "N/A"; the string itself stays null until set.
        /// </summary>
        [System.ComponentModel.DefaultValue("N/A")]
        public string groupName { get; set; }

        public bool visible { get; set; }
    }
}
