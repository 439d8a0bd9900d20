namespace FW_Android.Klasy
{
    /// <summary>
    /// A file of a past visit, as the customer's history gives it.
    /// </summary>
    public class FilesVM
    {
        public string FileUrl { get; set; }
    }
}
