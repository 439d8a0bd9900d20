using System;

namespace FW_Android.Klasy
{
    /// <summary>
    /// One job of a day on the main screen, carried as JSON in the calendar event's Details.
    /// </summary>
    public class ListaDzien
    {
        public int ZlecenieId { get; set; }
        public string numerZlecenia { get; set; }
        public string Firma { get; set; }
        public string adres { get; set; }
        public string osoba { get; set; }
        public string telefon { get; set; }
        public DateTime data { get; set; }
        public DateTime dataDo { get; set; }
        public int status { get; set; }
        public bool additional { get; set; }
        public int kontrahentID { get; set; }
        public int firmaID { get; set; }
        public int serwisantID { get; set; }
        public string lat { get; set; }
        public string lng { get; set; }
    }
}
