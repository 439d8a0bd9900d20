/*
 * SQLite row for one leave period of a userID from dateF to dateT. SQLite assigns loa_ID on
 * insert, and loarID matches LeaveOfAbsenceReasons only by value.
 */
using SQLite;

using System;

namespace FW_Android.Klasy.Baza
{
    public class LeaveOfAbsence
    {


        [AutoIncrement, PrimaryKey]
        public int loa_ID { get; set; }
        public int LeaveOfAbsenceID { get; set; }
        public int firmaID { get; set; }
        public DateTime dateF { get; set; }
        public DateTime dateT { get; set; }
        public int userID { get; set; }
        public DateTime modified { get; set; }
        public Guid guid { get; set; }
        public int loarID { get; set; }

    }
}
