namespace FW_Android.Klasy.Baza
{
    /// <summary>
    /// A person kept with a job (author, salesman, specialist): id and name.
    /// </summary>
    public class UserCache
    {
        public int ID { get; set; }
        public string imieNazwisko { get; set; }
    }
}
