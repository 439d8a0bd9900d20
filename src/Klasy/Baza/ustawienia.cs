/*
 * SQLite-mapped company settings row: GPS hours and interval, feature flags for jobs, buffer,
 * Wi-Fi-only mode, statistics, receipts and devices, plus timestamps of the last updates.
 */
using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    public class ustawienia
    {

        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int firmaID { get; set; }


        /// <summary>
        /// System.ComponentModel.DefaultValue only records a value for tools that read it, such as
        /// serializers. Each property still starts at its type default (false, 0, DateTime.MinValue
        /// or null) when the object is constructed.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public Boolean oplataPokaz { get; set; }


        [System.ComponentModel.DefaultValue(typeof(DateTime), "2011,1,1,8,0,0")]
        public DateTime godzinaGPSod { get; set; }

        [System.ComponentModel.DefaultValue(typeof(DateTime), "2011,1,1,18,0,0")]
        public DateTime godzinaGPSdo { get; set; }

        /// <summary>
        /// An integer with no unit stated in the code; 20 is only the recorded default.
        /// </summary>
        [System.ComponentModel.DefaultValue(20)]
        public int coIleGPS { get; set; }

        public Boolean dodawanieZlecen { get; set; }
        public DateTime modified { get; set; }

        public bool czyBuffor { get; set; }

        public bool czyGPSdojazd { get; set; }

        [System.ComponentModel.DefaultValue(false)]
        public bool czyTylkoWifi { get; set; }
        [System.ComponentModel.DefaultValue("")]
        public string prdouctAddLastSync { get; set; }
        [System.ComponentModel.DefaultValue(true)]
        public bool dodajStaty { get; set; }
        [System.ComponentModel.DefaultValue(typeof(DateTime), "2011,1,1,18,0,0")]
        public DateTime lastTowaryUpdate { get; set; }
        public bool checkUserGPS { get; set; }
        public bool gpsCords { get; set; }
        public bool receipt { get; set; }
        public bool devices { get; set; }
    }
}
