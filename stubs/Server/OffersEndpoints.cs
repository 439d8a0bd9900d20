// Stand-in for the office server: job offers, the job buffer, new jobs from the phone, customer devices and job documents.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace OfficeStandIn
{
    public static class OffersEndpoints
    {
        static readonly JsonSerializerOptions Out = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static IResult Json(JsonNode node) => Results.Text(node?.ToJsonString(Out) ?? "null", "application/json; charset=utf-8", null, 200);

        static JsonArray Copy(IEnumerable<JsonNode> nodes) => new JsonArray(nodes.Select(n => n?.DeepClone()).ToArray());

        static async Task<JsonObject> Body(HttpRequest req)
        {
            using var reader = new StreamReader(req.Body);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text) as JsonObject;
        }

        static bool SameGuid(JsonNode a, string b) => string.Equals((string)a, b, StringComparison.OrdinalIgnoreCase);

        static List<JsonObject> DocumentsOf(OfficeData d, string guid) =>
            d.Arr("documents").OfType<JsonObject>().Where(x => SameGuid(x["zlecenieGuid"], guid)).ToList();

        /// <summary>
        /// A new job of the technician, as the office hands it out (wyslijRaport true, status 0), with
        /// the next free zlecenieID; the given fields (the ZleceniaOdbierz names) over the defaults.
        /// </summary>
        static JsonObject AddJob(OfficeData d, JsonObject fields)
        {
            int id = d.Jobs.OfType<JsonObject>().Select(j => OfficeData.Int(j["zlecenieID"])).DefaultIfEmpty(1000).Max() + 1;
            var job = new JsonObject
            {
                ["zlecenieID"] = id, ["status"] = 0, ["wyslijRaport"] = true, ["wystawFV"] = false, ["przelew"] = false,
                ["pobranaKwota"] = "0", ["uwagkiKlienta"] = "", ["uwagiSerwisanta"] = "", ["modified"] = OfficeData.Now(),
                ["guid"] = Guid.NewGuid().ToString(), ["sumaKontrolna"] = 0, ["numerZlecenia"] = $"ZL/{id}/{DateTime.Today.Year}",
                ["lokalizacjaID"] = 0, ["locationDescryption"] = "", ["tasksOpened"] = false, ["additional"] = false,
                ["checkList"] = new JsonArray(), ["urzadzenieZlecenie"] = new JsonArray(), ["urzadzeniePolaDodatkowe"] = new JsonArray(), ["jobAlerts"] = new JsonArray(),
            };
            foreach (var (key, value) in fields) job[key] = value?.DeepClone();
            d.Jobs.Add(job);
            return job;
        }

        static string Date(JsonNode n, string fallback = null) =>
            OfficeData.Date(n)?.ToString(OfficeData.DateFormat, CultureInfo.InvariantCulture) ?? fallback;

        public static void MapOffers(RouteGroupBuilder api, OfficeData d)
        {
            // List<JobsToAccept> offered to the technician; APIDocumentsList = the documents kept under the offer's Id.
            api.MapGet("getjobstoaccept", (int serwisantid) =>
            {
                lock (d.Sync)
                {
                    var offers = Copy(d.Where("jobOffers", "serwisantID", serwisantid));
                    foreach (var o in offers.OfType<JsonObject>()) o["APIDocumentsList"] = Copy(DocumentsOf(d, (string)o["Id"]));
                    return Json(offers);
                }
            });

            // AcceptJobInfo {Accepted, JobID, refusalID, CompanyID, WorkerID}. The offer leaves jobOffers; accepted, it
            // becomes a job of the technician (guid = the offer's Id); refused, {JobID, WorkerID, refusalID, data} goes
            // to refusals. 404: no such offer for that technician; 400: a refusal without one of the offer's reasons.
            api.MapPost("acceptjob", async (HttpRequest req) =>
            {
                var body = await Body(req);
                lock (d.Sync)
                {
                    var offer = d.Where("jobOffers", "serwisantID", OfficeData.Int(body?["WorkerID"])).FirstOrDefault(o => SameGuid(o["Id"], (string)body?["JobID"]));
                    if (offer == null) return Results.NotFound();
                    if (body["Accepted"]?.GetValue<bool>() == true)
                        AddJob(d, new JsonObject
                        {
                            ["FirmaID"] = OfficeData.Int(offer["firmaID"]), ["serwisantID"] = OfficeData.Int(offer["serwisantID"]),
                            ["guid"] = (string)offer["Id"], ["nazwaFirmy"] = (string)offer["ClientName"], ["ulica"] = (string)offer["ClientStreet"],
                            ["miasto"] = (string)offer["ClientCity"], ["kod"] = "", ["osoba"] = "", ["telefon"] = "",
                            ["data"] = (string)offer["StartDate"], ["dataDo"] = (string)offer["EndDate"],
                            ["opis"] = (string)offer["Description"], ["rodzaj"] = (string)offer["JobType"],
                        });
                    else
                    {
                        int reason = OfficeData.Int(body["refusalID"]);
                        if (!(offer["Refusals"] as JsonArray ?? new JsonArray()).Any(r => OfficeData.Int(r["Id"]) == reason)) return Results.BadRequest();
                        d.Arr("refusals").Add(new JsonObject { ["JobID"] = (string)offer["Id"], ["WorkerID"] = OfficeData.Int(body["WorkerID"]), ["refusalID"] = reason, ["data"] = OfficeData.Now() });
                    }
                    d.Arr("jobOffers").Remove(offer);
                    return Results.Ok();
                }
            });

            // List<Buffor> of the company.
            api.MapGet("getbuffor", (int firmaid) => { lock (d.Sync) return Json(Copy(d.Where("buffer", "firmaID", firmaid))); });

            // GrabBufforJob {fieldworkerID, bufforID, data}: the buffer job becomes a job of that technician, planned at
            // its dataBuffor; data (when it was taken) is kept as dataPobrania. 404: gone from the buffer, or no such technician.
            api.MapPost("grabbufforjob", async (HttpRequest req) =>
            {
                var body = await Body(req);
                lock (d.Sync)
                {
                    var row = OfficeData.ById(d.Arr("buffer"), "bufforID", OfficeData.Int(body?["bufforID"]));
                    var tech = d.FindTechnician(OfficeData.Int(body?["fieldworkerID"]));
                    if (row == null || tech == null) return Results.NotFound();
                    AddJob(d, new JsonObject
                    {
                        ["FirmaID"] = OfficeData.Int(row["firmaID"]), ["serwisantID"] = OfficeData.Int(tech["serwisantID"]),
                        ["nazwaFirmy"] = (string)row["nazwa"], ["ulica"] = (string)row["ulica"], ["kod"] = (string)row["kod"],
                        ["miasto"] = (string)row["miasto"], ["osoba"] = (string)row["osobaZglaszajaca"], ["telefon"] = (string)row["telefon"],
                        ["opis"] = (string)row["OpisZlecenia"], ["data"] = (string)row["dataBuffor"], ["rodzaj"] = "Serwis",
                        ["kontrahentID"] = OfficeData.Int(row["kontrahentID"]), ["dataPobrania"] = Date(body["data"]),
                    });
                    d.Arr("buffer").Remove(row);
                    return Results.Ok();
                }
            });

            // AddNewJob: a job of the technician with the customer's data; deviceID (a clientDevices urzadzenieID) becomes its device.
            api.MapPost("addnewjob", async (HttpRequest req) =>
            {
                var body = await Body(req);
                if (body == null || string.IsNullOrWhiteSpace((string)body["nazwaKlienta"])) return Results.BadRequest();
                lock (d.Sync)
                {
                    if (d.FindTechnician(OfficeData.Int(body["serwisantID"])) == null) return Results.NotFound();
                    var job = AddJob(d, new JsonObject
                    {
                        ["FirmaID"] = OfficeData.Int(body["firmaID"]), ["serwisantID"] = OfficeData.Int(body["serwisantID"]),
                        ["nazwaFirmy"] = (string)body["nazwaKlienta"], ["ulica"] = (string)body["ulica"], ["kod"] = (string)body["kod"],
                        ["miasto"] = (string)body["miasto"], ["osoba"] = (string)body["osoba"], ["telefon"] = (string)body["telefon"],
                        ["opis"] = (string)body["opis"], ["data"] = Date(body["data"], OfficeData.Now()), ["rodzaj"] = "Serwis",
                        ["kontrahentID"] = OfficeData.Int(body["klientID"]), ["lokalizacjaID"] = OfficeData.Int(body["lokalizacjaID"]),
                    });
                    var device = OfficeData.ById(d.Arr("clientDevices"), "urzadzenieID", OfficeData.Int(body["deviceID"]));
                    if (device != null)
                        job["urzadzenieZlecenie"].AsArray().Add(new JsonObject
                        {
                            ["urzadzenieZlecenieID"] = 0, ["zlecenieID"] = job["zlecenieID"]?.DeepClone(), ["nazwa"] = (string)device["nazwa"],
                            ["opis"] = "", ["urzadzeniaKlienciID"] = OfficeData.Int(device["urzadzenieID"]), ["guid"] = (string)job["guid"],
                        });
                    return Results.Ok();
                }
            });

            // List<maszynyLista> {urzadzenieID, nazwa, pola} of a customer.
            api.MapGet("pobierzurzadzenia", (int kontrahentid) => { lock (d.Sync) return Json(Copy(d.Where("clientDevices", "kontrahentID", kontrahentid))); });

            // List<DokumentyWidok> kept under a job's (or an offer's) guid.
            api.MapGet("getdocs", (string zlecenieGuid) => { lock (d.Sync) return Json(Copy(DocumentsOf(d, zlecenieGuid))); });

            // AddJobFileAPI {FileName, Description, FileUrl, Guid}: a file the technician put in the job's container.
            api.MapPost("addfiletojob", async (HttpRequest req) =>
            {
                var body = await Body(req);
                if (body == null || string.IsNullOrWhiteSpace((string)body["FileUrl"])) return Results.BadRequest();
                lock (d.Sync)
                {
                    var guid = (string)body["Guid"];
                    var job = d.Jobs.OfType<JsonObject>().FirstOrDefault(j => SameGuid(j["guid"], guid));
                    d.Arr("documents").Add(new JsonObject
                    {
                        ["zlecenieID"] = job == null ? 0 : OfficeData.Int(job["zlecenieID"]), ["zlecenieGuid"] = guid,
                        ["nazwa"] = (string)body["FileName"], ["opis"] = (string)body["Description"], ["url"] = (string)body["FileUrl"],
                        ["existLocal"] = false, ["data"] = OfficeData.Now(),
                    });
                    return Results.Ok();
                }
            });
        }
    }
}
