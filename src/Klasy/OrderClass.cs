/*
 * Order shape with an lp number, an orderNo string and a nullable delivery date. It has no SQLite
 * attributes.
 */
using FW_Android.Klasy;
using System;

namespace FW_Android.Klasy
{
    public class OrderClass
    {
        public int partOrderID { get; set; }
        public DateTime orderDate { get; set; }
        public string orderNo { get; set; }
        public int lp { get; set; }
        public bool send { get; set; }
        public DateTime? delivery { get; set; }
        public int phoneOrderID { get; set; }
        public DateTime modified { get; set; }
    }
}
