/*
 * SQLite row for a stored text of one firmaID. SQLite assigns textID on insert, textMessageID is a
 * separate column, and deleted and sended are flags.
 */
using System;
using SQLite;

namespace FW_Android.Klasy.Baza
{
    public class TextMessages
    {
        [PrimaryKey, AutoIncrement]
        public int textID { get; set; }
        public int textMessageID { get; set; }
        public int firmaID { get; set; }
        public string name { get; set; }
        public DateTime modified { get; set; }
        public bool deleted { get; set; }
        public bool sended { get; set; }
    }
}
