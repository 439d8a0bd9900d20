/*
 * Internal class holding the strings firma, ulica, miasto, kod, osoba, opis and telefon plus one
 * DateTime data.
 */
using System;

namespace FW_Android.Klasy
{
    class ZlecenieSzczegoly
    {
        public string firma { get; set; }
        public string ulica { get; set; }
        public string miasto { get; set; }
        public string kod { get; set; }
        public DateTime data { get; set; }
        public string osoba { get; set; }
        public string opis { get; set; }
        public string telefon { get; set; }

    }
}
