/*
 * SQLite-mapped event row with a local auto-incremented id, company, job and serwisant IDs, an
 * integer status, dates and a checksum.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    public class zdarzenie
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        /// <summary>
        /// Newtonsoft writes and reads these three IDs under lowercase names such as firmaid, while
        /// the other properties keep their own names.
        /// </summary>
        [JsonProperty(PropertyName = "firmaid")]
        public int FirmaID { get; set; }
        [JsonProperty(PropertyName = "zlecenieid")]
        public int ZlecenieID { get; set; }
        public int status { get; set; }
        public DateTime data { get; set; }
        [JsonProperty(PropertyName = "serwisantid")]
        public int serwisantID { get; set; }
        public string data2 { get; set; }
        public int sumaKontrolna { get; set; }
        public string opis { get; set; }
        public DateTime modified { get; set; }
    }
}
