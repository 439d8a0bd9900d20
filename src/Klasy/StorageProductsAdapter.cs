/*
 * List row shape that holds two decimal amounts side by side, ilosc and iloscNaMagazynie, plus
 * cena, sumakontrolna and TypeOfProReleID.
 */
namespace FW_Android.Klasy
{
    public class StorageProductsAdapter
    {
        public int productID { get; set; }
        public string nazwa { get; set; }
        public string imageURL { get; set; }
        public decimal ilosc { get; set; }
        public string ean { get; set; }
        public decimal iloscNaMagazynie { get; set; }
        public int TypeOfProReleID { get; set; }
        public int sumakontrolna { get; set; }

        public decimal cena { get; set; }



    }
}
