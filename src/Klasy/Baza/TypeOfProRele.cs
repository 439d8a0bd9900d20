/*
 * SQLite row for a release type per firmaID. SQLite assigns MobTypeOfProReleID on insert, and
 * modified is a string. @default needs the verbatim prefix because default is a C# keyword; the
 * column itself is named default.
 */
using SQLite;

namespace FW_Android.Klasy.Baza
{
    public class TypeOfProRele
    {

        [AutoIncrement, PrimaryKey]
        public int MobTypeOfProReleID { get; set; }
        public int TypeOfProReleID { get; set; }
        public int firmaID { get; set; }
        public string releaseName { get; set; }
        public string releaseIco { get; set; }
        public string modified { get; set; }
        public bool deleted { get; set; }
        public bool @default { get; set; }

    }
}
