using SQLite;

namespace FW_Android.Klasy.Baza
{
    /// <summary>
    /// A department of the company, offered with the customers on a job.
    /// </summary>
    public class Departament
    {
        [PrimaryKey]
        public int ID { get; set; }
        public string nazwa { get; set; }
    }
}
