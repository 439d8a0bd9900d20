/*
 * Display shape for a product list row, with no table attributes. Its ile field is text, not a
 * number.
 */
namespace FW_Android.Klasy.Baza
{
    public class TowaryWidok
    {
        public string nazwa { get; set; }
        public string imgUrl { get; set; }
        public string ile { get; set; }
        public int twoarID { get; set; }
        public string kod { get; set; }
        public string ean { get; set; }
        public int TypeOfProReleID { get; set; }
    }
}
