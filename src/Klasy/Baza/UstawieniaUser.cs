/*
 * SQLite table holding four boolean user settings, keyed by a database-assigned ustawieniaUserID.
 */
using SQLite;

namespace FW_Android.Klasy.Baza
{
    public class UstawieniaUser
    {
        [PrimaryKey, AutoIncrement]
        public int ustawieniaUserID { get; set; }
        public bool visibleBufor { get; set; }

        public bool editDayStats { get; set; }

        public bool editKilometers { get; set; }

        public bool addDayStats { get; set; }
        }
}
