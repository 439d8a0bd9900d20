/*
 * Local SQLite row for one checklist item of a job. SQLite assigns mobileCheckListID on insert,
 * while checkListID and zlecenieID are plain columns that no constraint links to other tables.
 */
using System;
using System.ComponentModel;
using SQLite;

namespace FW_Android.Klasy.Baza
{
    public class CheckList
    {
        [AutoIncrement, PrimaryKey]
        public int mobileCheckListID { get; set; }
        public int checkListID { get; set; }
        public int zlecenieID { get; set; }
        public string nazwa { get; set; }
        public string opis { get; set; }

        [DefaultValue(false)]
        public bool wykonane { get; set; }

        public string opisSerwisanta { get; set; }
        public DateTime modified { get; set; }

        public string guid { get; set; }
        [DefaultValue(0)]
        public int urzadzenieID { get; set; }

        public bool required { get; set; }
        public bool picture { get; set; }
        public string picURL { get; set; }
        /// <summary>
        /// sqlite-net stores a byte array as a blob, so a row can carry the picture bytes itself
        /// alongside picURL.
        /// </summary>
        public byte[] picStream { get; set; }
        public bool synchronized { get; set; }

    }
}
