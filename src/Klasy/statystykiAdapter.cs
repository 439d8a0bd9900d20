/*
 * Row shape where pracaTotal and dojazdTotal are strings and kilometry is a decimal.
 */
namespace FW_Android.Klasy
{
    public class statystykiAdapter
    {

        public int statystykiID { get; set; }

        public string data { get; set; }

        public string pracaTotal { get; set; }
        public string dojazdTotal { get; set; }

        public decimal kilometry { get; set; }

    }



}
