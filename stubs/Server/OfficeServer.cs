// Stand-in for the office server: the ASP.NET Core host and the api/mobileapi endpoints the app calls.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace OfficeStandIn
{
    public static partial class OfficeServer
    {
        /// <summary>The data of the server started last (each started server keeps its own).</summary>
        public static OfficeData Data { get; private set; }

        /// <summary>data.json beside the built assembly (copied there from the project).</summary>
        public static string DefaultDataFile => Path.Combine(AppContext.BaseDirectory, "data.json");

        /// <summary>
        /// Builds the server, maps the endpoints, starts listening on url (e.g. "http://127.0.0.1:0"
        /// for a free port; the bound address is then in app.Urls) and returns the running app.
        /// </summary>
        public static WebApplication Start(string url, string dataFile = null)
        {
            var data = OfficeData.Load(dataFile ?? DefaultDataFile);
            // No settings files to watch: many servers in one test run would use up the watchers.
            Environment.SetEnvironmentVariable("DOTNET_hostBuilder__reloadConfigOnChange", "false");
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(OfficeServer).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            Map(app, data);
            app.StartAsync().GetAwaiter().GetResult();
            Data = data;
            return app;
        }

        static readonly JsonSerializerOptions Out = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static IResult Json(JsonNode node, int status = 200) =>
            Results.Text(node?.ToJsonString(Out) ?? "null", "application/json; charset=utf-8", null, status);

        static JsonArray Copy(IEnumerable<JsonNode> nodes) => new JsonArray(nodes.Select(n => n?.DeepClone()).ToArray());

        static async Task<JsonNode> Body(HttpRequest req)
        {
            using var reader = new StreamReader(req.Body);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
        }

        static void Map(WebApplication app, OfficeData d)
        {
            var api = app.MapGroup("api/mobileapi");
            MapTracking(api, d);
            OffersEndpoints.MapOffers(api, d);
            JobEndpoints.MapJob(api, d);
            WorkTimeEndpoints.MapWorkTime(api, d);
            MapOrders(api, d);
            ReportEndpoints.MapReport(api, d);
            MapMap(app, api, d);

            // Logowanie {login, haslo} -> Status; wrong login or password -> 401.
            api.MapPost("logowanie", async (HttpRequest req, string appName = null) =>
            {
                var body = await Body(req);
                lock (d.Sync)
                {
                    var t = d.FindTechnicianByLogin((string)body?["login"]);
                    bool ok = t != null && (string)t["password"] == (string)body?["haslo"];
                    var logins = d.Arr("logins");
                    logins.Add(new JsonObject { ["login"] = (string)body?["login"], ["appName"] = appName, ["ok"] = ok, ["data"] = OfficeData.Now() });
                    if (!ok)
                        return Json(new JsonObject { ["StatusID"] = 0, ["Wiadomosc"] = "Błędny login lub hasło" }, 401);
                    return Json(new JsonObject
                    {
                        ["sesjaID"] = logins.Count,
                        ["sesjaGuid"] = Guid.NewGuid().ToString(),
                        ["userID"] = OfficeData.Int(t["serwisantID"]),
                        ["data"] = OfficeData.Now(),
                        ["StatusID"] = 1,
                        ["Wiadomosc"] = "Zalogowano",
                        ["firmaid"] = OfficeData.Int(t["firmaid"]),
                        ["guid"] = (string)t["guid"],
                    });
                }
            });

            api.MapGet("versioncheck", () => { lock (d.Sync) return Json(JsonValue.Create(d.AppVersion)); });

            api.MapGet("pobierzdaneserwisanta", (int serwisantid) =>
            {
                lock (d.Sync)
                {
                    var t = d.FindTechnician(serwisantid);
                    if (t == null) return Results.NotFound();
                    return Json(new JsonObject
                    {
                        ["serwisantID"] = serwisantid,
                        ["firmaid"] = OfficeData.Int(t["firmaid"]),
                        ["imie"] = (string)t["imie"],
                        ["nazwisko"] = (string)t["nazwisko"],
                        ["ImieNazwisko"] = $"{t["imie"]} {t["nazwisko"]}",
                        ["guid"] = (string)t["guid"],
                    });
                }
            });

            // List<ZleceniaOdbierz> of the technician (the app itself keeps only wyslijRaport == true).
            api.MapGet("getnewjobs3", (int serwisantid) => { lock (d.Sync) return Json(Copy(d.JobsOf(serwisantid))); });

            // Body: List<JobsToModified>, assumed {id (= zlecenieID), modified}. Answer: the jobs among
            // them whose server modified is later than the sent one (or unreadable), as List<Zlecenia>.
            api.MapPost("getmodifiedjobs", async (HttpRequest req) =>
            {
                var body = await Body(req) as JsonArray ?? new JsonArray();
                lock (d.Sync)
                {
                    var changed = new List<JsonNode>();
                    foreach (var item in body.OfType<JsonObject>())
                    {
                        var job = d.FindJob(OfficeData.Int(item["id"]));
                        var sent = OfficeData.Date(item["modified"]);
                        if (job != null && (sent == null || OfficeData.Date(job["modified"]) > sent)) changed.Add(job);
                    }
                    return Json(Copy(changed));
                }
            });

            // List<DeletedJobs>, assumed {zlecenieId, serwisantID}: the technician's jobs the office deleted.
            api.MapGet("deletejobs", (int serwisantid) =>
            {
                lock (d.Sync) return Json(Copy(d.Where("deletedJobs", "serwisantID", serwisantid)));
            });

            api.MapGet("pobierzuwagiserwisanta", (int zlecenieID) =>
            {
                lock (d.Sync) return Json(Copy(d.Where("uwagi", "zlecenieID", zlecenieID)));
            });

            // Uwagi: a note of a job that was already sent.
            api.MapPost("addcomment", async (HttpRequest req) =>
            {
                var note = (await Body(req))?.AsObject();
                if (note == null) return Results.BadRequest();
                lock (d.Sync) JobSync.StoreNote(d, OfficeData.Int(note["zlecenieID"]), note);
                return Results.Ok();
            });

            // List<Towary> of the company changed after data ("yyyy-MM-dd HH:mm"; unreadable or missing = all).
            api.MapGet("pobierztowary2", (int firmaid, string data = null) =>
            {
                var since = OfficeData.Date(JsonValue.Create(data)) ?? DateTime.MinValue;
                lock (d.Sync)
                    return Json(Copy(d.Where("towary", "FirmaID", firmaid).Where(t => (OfficeData.Date(t["modified"]) ?? DateTime.MaxValue) > since)));
            });

            api.MapGet("pobierzustawienia", (int firmaid) =>
            {
                lock (d.Sync)
                {
                    var row = d.Where("ustawienia", "firmaID", firmaid).FirstOrDefault();
                    return row == null ? Results.NotFound() : Json(row.DeepClone());
                }
            });
            api.MapGet("pobierzpaymentmethods", (int firmaid) => { lock (d.Sync) return Json(Copy(d.Where("paymentMethods", "firmaID", firmaid))); });
            api.MapGet("pobierztypeofprorele", (int firmaid) => { lock (d.Sync) return Json(Copy(d.Where("typeOfProRele", "firmaID", firmaid))); });
            api.MapGet("pobierzleaveofabsencereasons", (int firmaid) => { lock (d.Sync) return Json(Copy(d.Where("leaveOfAbsenceReasons", "firmaID", firmaid))); });

            api.MapGet("pobierzmagazynproducts", (int serwisantid) =>
            {
                lock (d.Sync)
                {
                    var storages = d.Where("storages", "serwisantID", serwisantid);
                    var ids = storages.Select(s => OfficeData.Int(s["StorageID"])).ToHashSet();
                    var products = d.Arr("storageProducts").OfType<JsonObject>().Where(p => ids.Contains(OfficeData.Int(p["stroageID"])));
                    return Json(new JsonObject { ["MobileStorage"] = Copy(storages), ["MobileStorageProducts"] = Copy(products) });
                }
            });

            // Content {value = base64(gzip(UTF-8 JSON of GlowneSynchro))}.
            api.MapPost("synchrozlecenia7", async (HttpRequest req) =>
            {
                JsonObject sync;
                try { sync = JobSync.Unwrap(await Body(req)); }
                catch (Exception e) { return Results.BadRequest("error: " + e.Message); }
                if (sync?["zlecenie"] is not JsonObject) return Results.BadRequest("error: no zlecenie");
                lock (d.Sync) JobSync.Apply(d, sync);
                return Json(new JsonObject { ["StatusID"] = 1, ["Wiadomosc"] = "OK" });
            });

            // Body: List<DoUsuniecia> {zlecenieID, serwisantID}: jobs the app would remove (status < 2 or 50).
            // Answer: List<int> of those the office no longer gives that technician (deleted, reassigned
            // or finished = 99); their deletedJobs entries are cleared.
            app.MapPost("api2/mobileusunjobs", async (HttpRequest req) =>
            {
                var body = await Body(req) as JsonArray ?? new JsonArray();
                lock (d.Sync)
                {
                    var gone = new JsonArray();
                    foreach (var item in body.OfType<JsonObject>())
                    {
                        int id = OfficeData.Int(item["zlecenieID"]), tech = OfficeData.Int(item["serwisantID"]);
                        var job = d.FindJob(id);
                        var deleted = d.DeletedJobs.OfType<JsonObject>().Where(x => OfficeData.Int(x["zlecenieId"]) == id).ToList();
                        if (job == null || deleted.Count > 0 || OfficeData.Int(job["serwisantID"]) != tech || OfficeData.Int(job["status"]) == 99)
                            gone.Add(id);
                        foreach (var x in deleted) d.DeletedJobs.Remove(x);
                    }
                    return Json(gone);
                }
            });
        }
    }
}
