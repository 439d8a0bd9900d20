/*
 * SQLite row for a job type. SQLite assigns jobTypePID on insert, and jobTypeID is a separate
 * plain column.
 */
using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    public class JobsTypes
    {
        [AutoIncrement, PrimaryKey]
        public int jobTypePID { get; set; }
        public int jobTypeID { get; set; }
        public string name { get; set; }
        public bool deleted { get; set; }
        public DateTime modified { get; set; }

    }
}
