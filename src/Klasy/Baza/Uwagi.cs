/*
 * SQLite table of text notes tied to a zlecenieID and a serwisantID. uwagiGuid is a string kept
 * apart from the local auto-incremented uwagiID, and rows also carry share, modified and deleted
 * flags.
 */
using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    public class Uwagi
    {
        [PrimaryKey, AutoIncrement]
        public int uwagiID { get; set; }

        public string uwagiGuid { get; set; }
        public string serwisant { get; set; }
        public DateTime data { get; set; }
        public string uwagiText { get; set; }
        public int serwisantID { get; set; }
        public int zlecenieID { get; set; }

        public bool share { get; set; }
        public DateTime modified { get; set; }

        /// <summary>
        /// The attribute does not assign anything; the bool simply starts false.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool deleted { get; set; }
    }
}
