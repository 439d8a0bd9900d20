/*
 * SQLite-mapped cost line tied to a job by zlecenieID. The database assigns CostsID on insert, and
 * kwota is held as a decimal.
 */
using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    public class Costs
    {
        [PrimaryKey, AutoIncrement]
        public int CostsID { get; set; }

        public string nazwa { get; set; }

        public string opis { get; set; }

        public decimal kwota { get; set; }

        public int zlecenieID { get; set; }
        public DateTime modified { get; set; }


    }
}
