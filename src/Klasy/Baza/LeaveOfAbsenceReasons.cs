/*
 * SQLite row for one reason text per firmaID. SQLite assigns loar_ID on insert, and loarID is the
 * value that LeaveOfAbsence rows carry.
 */
using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    public class LeaveOfAbsenceReasons
    {
        [AutoIncrement, PrimaryKey]
        public int loar_ID { get; set; }
        public int loarID { get; set; }
        public int firmaID { get; set; }
        public DateTime modified { get; set; }
        public string reason { get; set; }
        public bool deleted { get; set; }

    }
}
