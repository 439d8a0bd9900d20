/*
 * Payment method record with a company link, cash and default flags, a deleted flag, a
 * modification time and a Guid.
 */
using System;

namespace FW_Android.Klasy.API
{
    public class PaymentMethodsAPI
    {
        public int paymentMethodID { get; set; }
        public int firmaID { get; set; }
        public string name { get; set; }
        public bool cash { get; set; }
        public DateTime modified { get; set; }
        public bool deleted { get; set; }

        public Guid guid { get; set; }
        public bool isDefault {get; set; }
    }
}
