/*
 * SQLite row that records a login by mail, firmaid, time and model, keyed by an id SQLite assigns
 * on insert.
 */
using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    public class LogowaniaTelefon
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string mail { get; set; }
        public int firmaid { get; set; }
        public DateTime data { get; set; }
        public string model { get; set; }

    }
}
