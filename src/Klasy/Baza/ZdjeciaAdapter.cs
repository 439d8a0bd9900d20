/*
 * Unstored view model for a photo: id, path and two Boolean flags.
 */
using System;

namespace FW_Android.Klasy.Baza
{
    public class ZdjeciaAdapter
    {
        public int id { get; set; }
        public String sciezka { get; set; }
        public Boolean widoczne { get; set; }
        public Boolean url { get; set; }
    }
}
