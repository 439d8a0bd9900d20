/*
 * SQLite row for a product used on a job. SQLite assigns MobileProductsJobsID on insert, ilosc and
 * cena are decimals, and storageID and TypeOfProReleID are plain columns.
 */
using SQLite;

namespace FW_Android.Klasy.Baza
{
    public class MobileProductsJobs
    {

        [PrimaryKey,AutoIncrement]
        public int MobileProductsJobsID { get; set; }
        public int productID { get; set; }
        public int firmaID { get; set; }
        public int zlecenieID { get; set; }
        public string modified { get; set; }
        public decimal ilosc { get; set; }
        public int storageID { get; set; }
        public int TypeOfProReleID { get; set; }
        public int serwisantID { get; set; }
        public int sumakontrolna { get; set; }
        public decimal cena { get; set; }

    }
}
