/*
 * Two shapes of one work time entry. WorkTime is an internal SQLite row with a database-assigned
 * workTimeID and a DateTime startDate. WorkTimeAPI drops the key and holds startDate as a string,
 * so converting between them needs a date format chosen by the caller.
 */
using System;

namespace FW_Android.Klasy.Baza
{
    class WorkTime
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int workTimeID { get; set; }
        public int firmaID { get; set; }
        public int userID { get; set; }
        public DateTime startDate { get; set; }
        public String latid { get; set; }
        public String longt { get; set; }
        public String GPSdesc { get; set; }
        public int status { get; set; }
        public String CheckSum { get; set; }
    }

    class WorkTimeAPI
    {
        public int firmaID { get; set; }
        public int userID { get; set; }
        public String startDate { get; set; }
        public String latid { get; set; }
        public String longt { get; set; }
        public String GPSdesc { get; set; }
        public int status { get; set; }
        public String CheckSum { get; set; }
    }
}
