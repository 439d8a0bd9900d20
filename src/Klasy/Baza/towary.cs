using SQLite;

using System.ComponentModel;

namespace FW_Android.Klasy.Baza
{
    public class Towary
    {
        /// <summary>
        /// id is set by SQLite on insert. modified is kept as a string.
        /// </summary>
        [PrimaryKey,AutoIncrement]
        public int id { get; set; }
        public int FirmaID { get; set; }
        public int magazynID { get; set; }
        public string nazwa { get; set; }
        public string imgUrl { get; set; }
        public decimal cena { get; set; }
        public string kod { get; set; }
        public string modified { get; set; }

        /// <summary>
        /// The attribute sets no field value: a new Towary still starts with ean null.
        /// </summary>
        [DefaultValue("")]
        public string ean { get; set; }
        public bool deleted { get; set; }

        /// <summary>
        /// The product's number, its VAT rate as text ("23%"), whether it is a category (choosing it
        /// sets the job's storage) and special_column 1 for the line that carries the system name.
        /// </summary>
        public int id_towary { get; set; }
        public string vat { get; set; }
        public bool kategoria { get; set; }
        public int special_column { get; set; }

    }
}
