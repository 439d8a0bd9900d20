/*
 * A pair of zlecenieID and serwisantID, with no table attributes.
 */
namespace FW_Android.Klasy
{
    public class DoUsuniecia
    {
        public int zlecenieID { get; set; }

        public int serwisantID { get; set; }

    }
}
