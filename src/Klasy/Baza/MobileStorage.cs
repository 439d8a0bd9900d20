/*
 * SQLite row for a storage of one serwisantID. SQLite assigns MobileStorageID on insert, StorageID
 * is a plain column, and modified is stored as a string.
 */
using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    public class MobileStorage
    {
        [PrimaryKey,AutoIncrement]
        public int MobileStorageID { get; set; }
        public int StorageID { get; set; }
        public string modified { get; set; }
        public Boolean deleted { get; set; }
        public string nazwa { get; set; }
        public int serwisantID { get; set; }

    }
}
