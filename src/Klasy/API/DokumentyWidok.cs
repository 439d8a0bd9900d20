namespace FW_Android.Klasy.API
{
    /// <summary>
    /// A document of a job: a blob of the job's container or a document the office attached.
    /// </summary>
    public class DokumentyWidok
    {
        public string nazwa { get; set; }
        public string url { get; set; }
        public bool existLocal { get; set; }
        public string MIMEType { get; set; }
        public string fileName { get; set; }
    }
}
