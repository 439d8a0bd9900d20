/*
 * SQLite row for a product in a storage, matched to that storage only by the value of stroageID.
 * SQLite assigns MobileProductStorageID on insert, cena and ilosc are decimals, and ean and kod
 * are free strings.
 */
using System;
using SQLite;

namespace FW_Android.Klasy.Baza
{
    public class MobileStorageProducts
    {
        [SQLite.AutoIncrement, PrimaryKey]
        public int MobileProductStorageID { get; set; }
        public int productID { get; set; }
        public int stroageID { get; set; }
        public string nazwa { get; set; }
        public string opis { get; set; }
        public decimal cena { get; set; }
        public string modified { get; set; }
        public Boolean deleted { get; set; }
        public string imageURL { get; set; }
        public decimal ilosc { get; set; }
        public string ean { get; set; }
        public string kod { get; set; }
    }

}
