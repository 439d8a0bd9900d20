/*
 * SQLite row for an order tied to a job by zlecenieID. SQLite assigns phoneOrderID on insert, and
 * delivery is nullable, so an order can exist without a delivery date.
 */
using System;

namespace FW_Android.Klasy.Baza
{
    public class Order
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int phoneOrderID { get; set; }
        public DateTime date { get; set; }
        public DateTime? delivery { get; set; }
        public int zlecenieID { get; set; }
        public Boolean send { get; set; }
        public DateTime modified { get; set; }
        public int partOrderID { get; set; }
        public string orderID { get; set; }

    }
}
