using Newtonsoft.Json;
using SQLite;

namespace FW_Android.Klasy.Baza
{
    /// <summary>
    /// Product used on a job. Quantity ile is stored as text, so parsing it to a number is up to
    /// the reader and may fail on bad input.
    /// </summary>
    public partial class ZlecenieTowary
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

        /// <summary>
        /// A service or product line of the job: its name, prices, quantity and value, how much was
        /// taken (Pobrano) and ordered in the storage, and the levels it was chosen from.
        /// </summary>
        public int pozycjaZleceniaID { get; set; }
        public string Nazwa { get; set; }
        public float CenaNetto { get; set; }
        public float CenaBrutto { get; set; }
        public float Ilosc { get; set; }
        public decimal Wartosc { get; set; }
        public decimal Pobrano { get; set; }
        public decimal ZamowionoWMagazynie { get; set; }
        public string poziom1 { get; set; }
        public string poziom2 { get; set; }
        public string poziom3 { get; set; }
        public int typStanowiskaUzytkownika { get; set; }

    }
}
