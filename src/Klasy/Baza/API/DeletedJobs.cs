namespace FW_Android.Klasy.Baza.API
{
    /// <summary>
    /// A job the office deleted, as the deletejobs call lists it.
    /// </summary>
    public class DeletedJobs
    {
        public int zlecenieId { get; set; }
    }
}
