/*
 * Bundles everything for one synchronization into one payload: one Zlecenia record plus lists of
 * its notes, events, photos, GPS positions, goods, tasks, extra device fields, costs and product
 * records. ZdjeciaUpload carries raw photo bytes, which Newtonsoft writes as a base64 string if it
 * serializes them. GoogleMapAPI is an unrelated point with coordinates, name and date.
 */
using System;
using System.Collections.Generic;

namespace FW_Android.Klasy.API
{
    public class GlowneSynchro
    {
        public List<Baza.Uwagi> uwagi { get; set; }

        public List<Baza.zdarzenie> zdarzenia { get; set; }
        public List<ZdjeciaUpload> zdjecia { get; set; }

        public List<GPS.PozycjaGpsZlecenie> pozycjaGPS { get; set; }

        public List<Baza.ZlecenieTowary> ZlecenieTowary { get; set; }
        public Baza.Zlecenia zlecenie { get; set; }

        public List<Baza.CheckList> zadania { get; set; }
        public List<Baza.urzadzeniePolaDodatkowe> urzadzeniePolaDodatkowe { get; set; }
        public List<Baza.Costs> Costs { get; set; }

        public List<Baza.MobileProductsJobs> MobileProductsJobs { get; set; }
    }

    public class ZdjeciaUpload
    {
        public byte[] stream { get; set; }
        public String fotoName { get; set; }
        public String opis { get; set; }
    }

    public class GoogleMapAPI
    {
        public Double lat { get; set; }
        public Double lng { get; set; }
        public String name { get; set; }
        public DateTime data { get; set; }

    }
}
