/*
 * SQLite row for a position tied to a job by zlecenieid. SQLite assigns id on insert, data2 is a
 * string, and powrot and sumaKontrolna are plain columns.
 */
using SQLite;

namespace FW_Android.Klasy.GPS
{
    public class PozycjaGpsZlecenie
    {

        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int zlecenieid { get; set; }
        public double latid { get; set; }
        public double longt { get; set; }
        public int firmaID { get; set; }
        public string data2 { get; set; }
        public string provider { get; set; }
        public int serwisantid { get; set; }
        public int sumaKontrolna { get; set; }
        public bool powrot { get; set; }

    }
}
