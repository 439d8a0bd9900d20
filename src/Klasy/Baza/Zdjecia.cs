/*
 * SQLite row pointing to a photo by its sciezka path string, with job and serwisant IDs and a
 * synchronized flag. Both IDs use lowercase JSON names.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    public class Zdjecia
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public String sciezka { get; set; }
        [JsonProperty(PropertyName = "zlecenieid")]
        public int zlecenieID { get; set; }
        [JsonProperty(PropertyName = "serwisantid")]
        public int serwisantID { get; set; }
        public bool synchronized { get; set; }
    }
}
