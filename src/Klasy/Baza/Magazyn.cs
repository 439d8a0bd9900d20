namespace FW_Android.Klasy.Baza
{
    /// <summary>
    /// The storage a job takes its goods from.
    /// </summary>
    public class Magazyn
    {
        public int magazynID { get; set; }
    }
}
