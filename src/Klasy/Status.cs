/*
 * Three plain shapes: Status, which is internal and holds session and status fields; Content,
 * which wraps one string value; and Powiadomienie, which Powiadomienia.Wyslij serializes as its
 * JSON request body.
 */
using System;

namespace FW_Android.Klasy
{
    class Status
    {

        public int sesjaID { get; set; }
        public Guid sesjaGuid { get; set; }
        public int userID { get; set; }
        public string data { get; set; }
        public int StatusID { get; set; }
        public string Wiadomosc { get; set; }
        public int firmaid { get; set; }
        public string guid { get; set; }
    }
    public class Content
    {
        public string value { get; set; }

    }

    public class Powiadomienie
    {
        public int firmaID { get; set; }
        public int rodzaj { get; set; }
        public int workerid  { get; set; }
    }
}
