/*
 * Change record for a product in a storage, with a decimal qnty and a DateTime modified.
 */
using System;

namespace FW_Android.Klasy
{
    public class StorageUpdates
    {

        public int productID { get; set; }
        public int storageID { get; set; }
        public DateTime modified { get; set; }
        public decimal qnty { get; set; }



    }
}
