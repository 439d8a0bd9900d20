namespace FW_Android.Klasy
{
    /// <summary>
    /// A job the phone holds, sent to getmodifiedjobs so that the server answers with the jobs
    /// changed since.
    /// </summary>
    public class JobsToModified
    {
        public int id { get; set; }
        public string modified { get; set; }
    }

    /// <summary>
    /// Flags shared between the sync calls.
    /// </summary>
    static class publiceClass
    {
        public static bool uwagiPobrane;
    }
}
