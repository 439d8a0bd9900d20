/*
 * Data shapes for accepting or refusing jobs. JobsToAccept describes an offered job keyed by a
 * Guid, with its documents and the refusal reasons to choose from. AcceptJobInfo is the reply:
 * JobID carries that Guid, Accepted gives the decision, and refusalID names one ApiRefusals Id.
 */
using System;
using System.Collections.Generic;

namespace FW_Android.Klasy.API
{
    /// <summary>
    /// Obiekt używany przez API do pobierania listy zleceń do akceptacji
    /// </summary>
    public class JobsToAccept
    {
        public Guid Id { get; set; }
        public string ClientName { get; set; }
        public string ClientCity { get; set; }
        public string ClientStreet { get; set; }
        public string ClientProvince { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public String Description { get; set; }
        public String JobType { get; set; }
        public List<DokumentyWidok> APIDocumentsList { get; set; }
        public List<ApiRefusals> Refusals { get; set; }
    }

    public class ApiRefusals
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class AcceptJobInfo
    {
        public bool Accepted { get; set; }
        public Guid JobID { get; set; }
        /// <summary>
        /// A plain int, so it is sent as 0 when nothing sets it, for example on an accepted job.
        /// </summary>
        public int refusalID { get; set; }
        public int CompanyID { get; set; }
        public int WorkerID { get; set; }
    }
}
