/*
 * SQLite row tied to a job by zlecenieID. SQLite assigns urzadzenieZlecenieID on insert, and guid
 * is stored as a string.
 */
using SQLite;

namespace FW_Android.Klasy.Baza
{
    public class UrzadzenieZlecenie
    {
        [PrimaryKey, AutoIncrement]
        public int urzadzenieZlecenieID { get; set; }

        public int zlecenieID { get; set; }

        public string nazwa { get; set; }
        public string opis { get; set; }
        public int urzadzeniaKlienciID { get; set; }
        public string guid { get; set; }


    }
}
