/*
 * Plain holder of client, address and device details for a new job. The three integer IDs default
 * to 0 when unset, and deviceName is kept separately as a string.
 */
using System;

namespace FW_Android.Klasy.API
{
    public class MobileNewJobModel
    {
        public String clientName { get; set; }
        public String street { get; set; }
        public String postal { get; set; }
        public String city { get; set; }
        public String phone { get; set; }
        public String person { get; set; }
        public int clientID { get; set; }
        public int locationID { get; set; }
        public int clientDeviceID { get; set; }
        public string deviceName { get; set; }
    }
}
