/*
 * Plain record of a buffer entry with company and contractor IDs, address and contact strings, a
 * description, two dates and an integer sla; it has no behaviour or table attributes.
 */
using System;

namespace FW_Android.Klasy.API
{
    public class Buffor
    {
        public int bufforID { get; set; }
        public int firmaID { get; set; }
        public int kontrahentID { get; set; }
        public string nazwa { get; set; }

        public string ulica { get; set; }

        public string kod { get; set; }

        public string miasto { get; set; }

        public string mail { get; set; }

        public string osobaZglaszajaca { get; set; }

        public string telefon { get; set; }
        public string OpisZlecenia { get; set; }
        /// <summary>
        /// dataBuffor and dateAdded are separate values; either stays at DateTime.MinValue if it is
        /// never set.
        /// </summary>
        public DateTime dataBuffor { get; set; }
        public int sla { get; set; }
        public DateTime dateAdded { get; set; }
    }
}
