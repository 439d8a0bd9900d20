using System.Linq;
using Newtonsoft.Json;
using SQLite;

namespace FW_Android.Klasy.Baza
{
    public partial class ZlecenieTowary
    {
        Towary towar;

        /// <summary>
        /// The product of the line (Towary.magazynID == TowarID), read once it is found.
        /// </summary>
        [Ignore, JsonIgnore]
        public Towary towarData
        {
            get
            {
                if (towar == null)
                    lock (DbSynchro.SyncObject)
                        towar = DbSynchro.db.Table<Towary>().Where(t => t.magazynID == TowarID).FirstOrDefault();
                return towar;
            }
        }
    }
}
