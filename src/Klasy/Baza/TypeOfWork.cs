/*
 * SQLite row for a work type per firmaID. SQLite assigns MobTypeOfWorkID on insert, and modified
 * is a string. @default needs the verbatim prefix because default is a C# keyword.
 */
using SQLite;
using System;

namespace FW_Android.Klasy.Baza
{
    public class TypeOfWork
    {
        [PrimaryKey, AutoIncrement]
        public int MobTypeOfWorkID { get; set; }
        public int TypeOfWorkID { get; set; }
        public int firmaID { get; set; }
        public string workName { get; set; }
        public string workIco { get; set; }
        public string modified { get; set; }
        public Boolean deleted { get; set; }
        public bool @default { get; set; }

    }
}
