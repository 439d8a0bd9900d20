using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace FW_Android.Klasy
{
    public static class Functions
    {
        /// <summary>
        /// Packs a request body for the server: the UTF-8 text gzipped, then as base64.
        /// </summary>
        public static string Compress(string text)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }
    }
}
