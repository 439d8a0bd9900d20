using SQLite;

namespace FW_Android.Klasy.Baza
{
    /// <summary>
    /// A system name typed on a job, kept once per text for the company.
    /// </summary>
    public class NazwaWpisana
    {
        [PrimaryKey]
        public int id { get; set; }
        public string nazwa { get; set; }
        public int firma { get; set; }
    }
}
