/*
 * A job status change: zlecenieID, an int status and a DateTime modified.
 */
using System;

namespace FW_Android.Klasy
{
    public class StatusChange
    {
        public int zlecenieID { get; set; }
        public int status { get; set; }
        public DateTime modified { get; set; }
    }
}
