/*
 * Leave entry shape with its dates and modified held as strings rather than DateTime, and with no
 * table attributes.
 */
namespace FW_Android.Klasy.Baza
{
    public class LoaAPI
    {
        public int userID { get; set; }
        public string dateF { get; set; }
        public string dateT { get; set; }
        public int reeasonID { get; set; }
        public string modified { get; set; }
    }
}
