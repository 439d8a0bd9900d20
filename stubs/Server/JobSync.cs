// Stand-in for the office server: unwraps the app's job sync (synchrozlecenia7) and stores what it carries.
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;

namespace OfficeStandIn
{
    public static class JobSync
    {
        /// <summary>
        /// Inverse of the app's Functions.Compress: Content {value} holds base64 of gzip of UTF-8 JSON.
        /// A 4-byte length prefix before the gzip header is skipped; a body that is already the
        /// GlowneSynchro JSON is taken as it is.
        /// </summary>
        public static JsonObject Unwrap(JsonNode body)
        {
            if (body is JsonObject o && o["zlecenie"] != null) return o;
            var bytes = Convert.FromBase64String((string)body?["value"] ?? throw new InvalidDataException("no value"));
            int start = bytes.Length > 6 && bytes[0] != 0x1f && bytes[4] == 0x1f && bytes[5] == 0x8b ? 4 : 0;
            using var gz = new GZipStream(new MemoryStream(bytes, start, bytes.Length - start), CompressionMode.Decompress);
            using var reader = new StreamReader(gz, Encoding.UTF8);
            return JsonNode.Parse(reader.ReadToEnd()).AsObject();
        }

        /// <summary>
        /// Stores one GlowneSynchro: the job's fields as sent (the app sends status 49 or 98 and moves to 50 or 99
        /// once the server says OK, so the office stores 50 or 99), modified = now; checklist and device
        /// field answers into the job; notes (by uwagiGuid), events, products, costs, storage products,
        /// GPS positions (each list replaced for the job) and photos (by name) into their top-level arrays;
        /// storage quantities follow MobileProductsJobs. Appends {zlecenieID, status, data} to synchroLog.
        /// </summary>
        public static void Apply(OfficeData d, JsonObject sync)
        {
            var sent = sync["zlecenie"].AsObject();
            int id = OfficeData.Int(sent["zlecenieID"]);
            int sentStatus = OfficeData.Int(sent["status"]);
            var job = d.FindJob(id);
            if (job == null)
            {
                job = new JsonObject { ["checkList"] = new JsonArray(), ["urzadzenieZlecenie"] = new JsonArray(),
                    ["urzadzeniePolaDodatkowe"] = new JsonArray(), ["jobAlerts"] = new JsonArray() };
                d.Jobs.Add(job);
            }
            foreach (var (key, value) in sent)
                if (key != "id") job[key] = value?.DeepClone();
            job["status"] = sentStatus == 49 ? 50 : sentStatus == 98 ? 99 : sentStatus;
            // The app counts the visit on (sumaKontrolna + 1) once the server took a finished or interrupted job.
            if (sentStatus == 49 || sentStatus == 98) job["sumaKontrolna"] = OfficeData.Int(sent["sumaKontrolna"]) + 1;
            job["modified"] = OfficeData.Now();

            foreach (var z in List(sync, "zadania"))
            {
                var row = OfficeData.ById(job["checkList"].AsArray(), "checkListID", OfficeData.Int(z["checkListID"]));
                if (row == null) continue;
                foreach (var key in new[] { "wykonane", "opisSerwisanta", "modified", "synchronized" }) row[key] = z[key]?.DeepClone();
                if (z["picStream"] is JsonValue pic)
                {
                    AddPhoto(d, id, new JsonObject { ["fotoName"] = $"checklist_{row["checkListID"]}.jpg", ["opis"] = (string)row["nazwa"], ["stream"] = pic.DeepClone() });
                    row["picURL"] = $"checklist_{row["checkListID"]}.jpg";
                }
                else if (((string)z["picURL"])?.Contains("http") == true) row["picURL"] = (string)z["picURL"];
            }

            foreach (var p in List(sync, "urzadzeniePolaDodatkowe"))
            {
                var row = job["urzadzeniePolaDodatkowe"].AsArray().OfType<JsonObject>().FirstOrDefault(f =>
                    OfficeData.Int(f["poleId"]) == OfficeData.Int(p["poleId"]) && OfficeData.Int(f["urzadzeniaKlienciID"]) == OfficeData.Int(p["urzadzeniaKlienciID"]));
                if (row == null) continue;
                row["wartosc"] = p["wartosc"]?.DeepClone();
                row["modified"] = p["modified"]?.DeepClone();
            }

            foreach (var u in List(sync, "uwagi")) StoreNote(d, id, u);

            // Storage quantities: give back what the job's previous MobileProductsJobs took, then take the new ones.
            Stock(d, d.Where("mobileProductsJobs", "zlecenieID", id), +1);
            Replace(d, "mobileProductsJobs", "zlecenieID", id, List(sync, "MobileProductsJobs"));
            Stock(d, d.Where("mobileProductsJobs", "zlecenieID", id), -1);

            Replace(d, "zdarzenia", "zlecenieid", id, List(sync, "zdarzenia"));
            Replace(d, "zlecenieTowary", "ZlecenieId", id, List(sync, "ZlecenieTowary"));
            Replace(d, "costs", "zlecenieID", id, List(sync, "Costs"));
            Replace(d, "pozycjeGPS", "zlecenieid", id, List(sync, "pozycjaGPS"));
            foreach (var f in List(sync, "zdjecia")) AddPhoto(d, id, f.DeepClone().AsObject());

            d.Arr("synchroLog").Add(new JsonObject { ["zlecenieID"] = id, ["status"] = sentStatus, ["data"] = OfficeData.Now() });
        }

        static List<JsonObject> List(JsonObject sync, string name) => (sync[name] as JsonArray)?.OfType<JsonObject>().ToList() ?? new List<JsonObject>();

        static void Replace(OfficeData d, string array, string key, int id, List<JsonObject> rows)
        {
            var a = d.Arr(array);
            foreach (var old in d.Where(array, key, id)) a.Remove(old);
            foreach (var r in rows) { var c = r.DeepClone().AsObject(); c[key] = id; a.Add(c); }
        }

        /// <summary>A note of the job, added or replaced by its uwagiGuid; the server numbers new ones.</summary>
        public static void StoreNote(OfficeData d, int id, JsonObject u)
        {
            var notes = d.Arr("uwagi");
            var row = notes.OfType<JsonObject>().FirstOrDefault(n => (string)n["uwagiGuid"] == (string)u["uwagiGuid"]);
            var copy = u.DeepClone().AsObject();
            copy["zlecenieID"] = id;
            if (row != null) { copy["uwagiID"] = row["uwagiID"]?.DeepClone(); notes[notes.IndexOf(row)] = copy; }
            else { copy["uwagiID"] = notes.OfType<JsonObject>().Select(n => OfficeData.Int(n["uwagiID"])).DefaultIfEmpty(0).Max() + 1; notes.Add(copy); }
        }

        static void AddPhoto(OfficeData d, int id, JsonObject photo)
        {
            var a = d.Arr("zdjecia");
            foreach (var old in d.Where("zdjecia", "zlecenieID", id).Where(p => (string)p["fotoName"] == (string)photo["fotoName"])) a.Remove(old);
            photo["zlecenieID"] = id;
            photo["size"] = ((string)photo["stream"])?.Length * 3 / 4 ?? 0;
            a.Add(photo);
        }

        static void Stock(OfficeData d, List<JsonObject> used, int sign)
        {
            foreach (var u in used)
            {
                var p = d.Arr("storageProducts").OfType<JsonObject>().FirstOrDefault(s =>
                    OfficeData.Int(s["productID"]) == OfficeData.Int(u["productID"]) && OfficeData.Int(s["stroageID"]) == OfficeData.Int(u["storageID"]));
                if (p == null) continue;
                p["ilosc"] = OfficeData.Dec(p["ilosc"]) + sign * OfficeData.Dec(u["ilosc"]);
                p["modified"] = OfficeData.Now();
            }
        }
    }
}
