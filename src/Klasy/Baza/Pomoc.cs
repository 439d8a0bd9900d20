using SQLite;

namespace FW_Android.Klasy.Baza
{
    /// <summary>
    /// A helper who can do a job with the technician.
    /// </summary>
    public class Pomoc
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int firmaID { get; set; }
        public string imieNazwisko { get; set; }
    }
}
