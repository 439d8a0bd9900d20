namespace FW_Android.Klasy.API
{
    /// <summary>
    /// Obiekt używany przez API do pobierania listy serwisantów
    /// </summary>
    public class zmienSerwisanta
    {
        /// <summary>
        /// Reassigns a job to another worker.
        /// </summary>
        public int serwisantID { get; set; }
        public int zlecenieID { get; set; }
    }
    public class ListaSerwisantow
    {
        public int serwisantID { get; set; }
        public string ImieNazwisko { get; set; }
    }


    /// <summary>
    /// Obiekt używany przez przy pobieraniu wszystkich zleceń
    /// </summary>
    public class SelectList
    {
        /// <summary>
        /// Value is text even when it holds a numeric id, so callers parse it.
        /// </summary>
        public string Text { get; set; }
        public string Value { get; set; }
    }
}
