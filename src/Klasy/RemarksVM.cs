namespace FW_Android.Klasy
{
    /// <summary>
    /// A note of a past visit, as the customer's history gives it.
    /// </summary>
    public class RemarksVM
    {
        public string CreateDate { get; set; }
        public string RemarkText { get; set; }
    }
}
