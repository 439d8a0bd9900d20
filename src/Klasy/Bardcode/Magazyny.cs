using System.Collections.Generic;
using System.Linq;
using FW_Android.Klasy.Baza;

namespace FW_Android.Klasy.Bardcode
{
    /// <summary>
    /// The storages goods can be booked from, shared by the screens that book them.
    /// </summary>
    public class Magazyny
    {
        /// <summary>
        /// The technician's active storages from the last sync; empty when there is none to book from.
        /// </summary>
        public static List<MobileStorage> Shared
        {
            get
            {
                lock (DbSynchro.SyncObject)
                {
                    return DbSynchro.db.Table<MobileStorage>().Where(m => !m.deleted).ToList();
                }
            }
        }
    }
}
