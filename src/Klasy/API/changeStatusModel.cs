/*
 * Carries a job ID, a worker ID and an extra Guid together.
 */
using System;

namespace FW_Android.Klasy.API
{
    public class changeStatusModel
    {
        public int jobID { get; set; }
        public int workerID { get; set; }
        public Guid extraID { get; set; }
    }
}
