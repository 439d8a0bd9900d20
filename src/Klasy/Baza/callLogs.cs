/*
 * Two SQLite row types for calls. CallLogs keys on callID2, assigned on insert, and keeps callID
 * as a plain column. CallLogs2 instead uses callID itself as the insert-assigned key, and it
 * stores date as a string and guid as a Guid.
 */
using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    public class CallLogs
    {
        [PrimaryKey, AutoIncrement]
        public int callID2 { get; set; }
        public int callID { get; set; }
        public int firmaID { get; set; }
        public int userID { get; set; }
        public int kontrahentID { get; set; }
        public DateTime date { get; set; }
        public int zlecenieID { get; set; }
        public bool answerd { get; set; }
        public string phone { get; set; }

    }


    public class CallLogs2
    {
        [AutoIncrement, PrimaryKey]
        public int callID { get; set; }
        public string phone { get; set; }
        public int firmaID { get; set; }
        public int userID { get; set; }
        public Guid guid { get; set; }
        public string date { get; set; }
    }
}
