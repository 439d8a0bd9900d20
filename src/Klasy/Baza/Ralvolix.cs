using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    class Ralvolix
    {

        /// <summary>
        /// ralvolixID is set by SQLite on insert. zlecenieID has no constraint here.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ralvolixID { get; set; }
        public int zlecenieID { get; set; }
        public bool czesciPlatne { get; set; }
        public bool pozostalePlatne { get; set; }
        public bool dopuszcza { get; set; }
        public string sposob { get; set; }
        public string miejsce { get; set; }
        public DateTime modified { get; set; }
        public Guid guid { get; set; }
    }
}
