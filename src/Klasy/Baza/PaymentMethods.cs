/*
 * SQLite row for a payment method of one firmaID. SQLite assigns paymenthMethodMobileID on insert,
 * and cash and isDefault are flags. ToString returns name unchanged, so it returns null when no
 * name was set.
 */
using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    public class PaymentMethods
    {
        [PrimaryKey, AutoIncrement]
        public int paymenthMethodMobileID { get; set; }
        public int paymentMethodID { get; set; }
        public int firmaID { get; set; }
        public string name { get; set; }
        public bool cash { get; set; }
        public DateTime modified { get; set; }
        public bool deleted { get; set; }
        public Guid guid { get; set; }
        public bool isDefault { get; set; } // do automatycznej zaznaczania

        /// <summary>The method's name, as the payment dialog lists it.</summary>
        public override string ToString() => name;
    }
}
