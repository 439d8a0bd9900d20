/*
 * Knowledge base entry holding name and body text and a list of files, each a file name and a URL
 * string.
 */
using System.Collections.Generic;

namespace FW_Android.Klasy.API
{
    public class knowledgeBaseAPI
    {
        public string name { get; set; }
        public string body { get; set; }
        public List<knowledgeBaseFilesAPI> files { get; set; }
    }

    public class knowledgeBaseFilesAPI
    {
        public string fileName { get; set; }
        public string fileUrl { get; set; }
    }
}
