/*
 * Transfer shapes for an order and its lines. ApiOrder mirrors the Order row but keeps date and
 * modified as strings, and it nests its lines as a list of ApiOrderProductList. Each line has its
 * own partOrderID and partOrderListID fields.
 */
using FW_Android.Klasy.Baza;
using SQLite;
using System;
using System.Collections.Generic;

namespace FW_Android.Klasy.Baza
{
    public class ApiOrder
    {
         
        public string date { get; set; }
        public DateTime? delivery { get; set; }
        public int zlecenieID { get; set; }
        public Boolean send { get; set; }
        public string modified { get; set; }
        public string orderID { get; set; }
        public int partOrderID { get; set; }
        public int phoneOrderID { get; set; }
        public List<ApiOrderProductList> ApiOrderProductList { get; set; }

    }

    /// <summary>
    /// Line item shape. Unlike ApiOrder, its modified is a DateTime, and qnty is a decimal.
    /// </summary>
    public class ApiOrderProductList
    {
        public decimal qnty { get; set; }
        public string name { get; set; }
        public DateTime modified { get; set; }
        public int partOrderListID { get; set; }
        public int partOrderID { get; set; }
    }

}
