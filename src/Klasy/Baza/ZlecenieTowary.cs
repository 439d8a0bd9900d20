using Newtonsoft.Json;
using SQLite;

namespace FW_Android.Klasy.Baza
{
    /// <summary>
    /// Product used on a job. Quantity ile is stored as text, so parsing it to a number is up to
    /// the reader and may fail on bad input.
    /// </summary>
    public class ZlecenieTowary
    {

        [AutoIncrement, PrimaryKey]
        public int id { get; set; }
        public int FirmaID { get; set; }
        public int ZlecenieId { get; set; }
        public int TowarID { get; set; }
        public int serwisantID { get; set; }
        public string ile { get; set; }
        public string dodane { get; set; }
        public string ean { get; set; }
        /// <summary>
        /// Meaning comes from the server's type list. 0 is also the value of an unset int.
        /// </summary>
        public int TypeOfProReleID { get; set; }
    }
}
