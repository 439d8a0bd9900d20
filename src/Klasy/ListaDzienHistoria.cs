using System;
using System.Collections.Generic;

namespace FW_Android.Klasy
{
    /// <summary>
    /// One past visit of the customer, as the server's history gives it, with the visit's notes
    /// and photos for the history modes of Uwagi and Zdjecia.
    /// </summary>
    public class ListaDzienHistoria
    {
        public DateTime data { get; set; }
        public string Firma { get; set; }
        public string adres { get; set; }
        public string telefon { get; set; }
        public string opis { get; set; }
        public string uwagiSerwisanta { get; set; }
        public List<RemarksVM> comments { get; set; }
        public List<FilesVM> pictures { get; set; }
    }
}
