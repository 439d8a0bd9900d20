/*
 * Request pairing a fieldworkerID with a bufforID, with the date as a string.
 */
using System;

namespace FW_Android.Klasy.API
{
    public class GrabBufforJob
    {
        public int fieldworkerID { get; set; }
        public int bufforID { get; set; }
        public String data { get; set; }
    }
}
