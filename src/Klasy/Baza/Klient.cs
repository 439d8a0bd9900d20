using SQLite;

namespace FW_Android.Klasy.Baza
{
    /// <summary>
    /// A customer of the company, downloaded for the customer choice on a job. userID is the
    /// customer's user account, if it has one.
    /// </summary>
    public class Klient
    {
        [PrimaryKey]
        public int ID { get; set; }
        public string nazwa { get; set; }
        public int? userID { get; set; }
    }
}
