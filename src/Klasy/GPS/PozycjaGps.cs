/*
 * Position record with latid and longt as doubles, a string id, and data as a long rather than a
 * DateTime.
 */
namespace FW_Android.Klasy.GPS
{
    public class PozycjaGPS
    {
        public string id { get; set; }
        public double latid { get; set; }
        public double longt { get; set; }
        public int serwsantid { get; set; }
        public int firmaID { get; set; }
        public long data { get; set; }
        public string provider { get; set; }
    }
}
