/*
 * SQLite row for one line of an order. SQLite assigns partListPhoneID on insert, phoneOrderID
 * matches Order.phoneOrderID by value only, and qnty is a decimal.
 */
using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    public class OrderPartList { 


        [PrimaryKey, AutoIncrement]
        public int partListPhoneID {get;set;}
        public int phoneOrderID { get; set; }
        public decimal qnty { get; set; }
        public string name { get; set; }
        public int magazynID { get; set; }
        public DateTime modified { get; set; }
        public int partOrderListID { get; set; }
        public int partOrderID { get; set; }


    }
}
