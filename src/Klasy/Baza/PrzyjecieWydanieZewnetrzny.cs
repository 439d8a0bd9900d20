using SQLite;

namespace FW_Android.Klasy.Baza
{
    /// <summary>
    /// External goods receipt (PZ) or issue (WZ) note of a job, with the office's numbers.
    /// </summary>
    public class PrzyjecieWydanieZewnetrzny
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int pzID { get; set; }
        public int wzID { get; set; }
        public bool synchronized { get; set; }
    }
}
