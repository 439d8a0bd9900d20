/*
 * Plain data holder for a file entry: name, description, URL string and a Guid.
 */
using System;

namespace FW_Android.Klasy.API
{
    public class AddJobFileAPI
    {
        public string FileName { get; set; }
        public string Description { get; set; }
        public string FileUrl { get; set; }
        public Guid Guid { get; set; }
    }
}
