// Stand-in for the office server: its in-memory data, loaded from data.json and changed by what the app sends.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace OfficeStandIn
{
    /// <summary>
    /// The office's data as one JSON tree (<see cref="Root"/>), with the top-level arrays named as in
    /// data.json. Property names are those of the app's C# models, so a node is served as stored.
    /// Dates in data.json may be written "today", "today+1 09:00" or "today-2 16:30"; at load they
    /// become "yyyy-MM-dd HH:mm:ss" (local time). Lock <see cref="Sync"/> when reading or changing
    /// the tree while the server runs.
    /// </summary>
    public class OfficeData
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        public readonly object Sync = new object();
        public JsonObject Root { get; }

        public OfficeData(JsonObject root)
        {
            Root = root;
            ResolveDates(Root);
            foreach (var job in Jobs.OfType<JsonObject>())
                foreach (var list in new[] { "checkList", "urzadzenieZlecenie", "urzadzeniePolaDodatkowe", "jobAlerts" })
                    if (job[list] is not JsonArray) job[list] = new JsonArray(); // the office sends each list, empty where the job has none
        }

        public static OfficeData Load(string file) =>
            new OfficeData(JsonNode.Parse(File.ReadAllText(file)).AsObject()) { Folder = Path.GetDirectoryName(Path.GetFullPath(file)) };

        /// <summary>The folder of data.json, where the files it names by a relative address lie.</summary>
        public string Folder { get; private set; }

        public static string Now() => DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);

        /// <summary>The top-level array called name, created empty when missing.</summary>
        public JsonArray Arr(string name)
        {
            if (Root[name] is JsonArray a) return a;
            a = new JsonArray();
            Root[name] = a;
            return a;
        }

        public JsonObject Settings => Root["settings"] as JsonObject ?? (JsonObject)(Root["settings"] = new JsonObject());
        public string AppVersion { get => (string)Settings["appVersion"]; set => Settings["appVersion"] = value; }
        public JsonArray Technicians => Arr("technicians");
        public JsonArray Jobs => Arr("jobs");
        public JsonArray DeletedJobs => Arr("deletedJobs");

        public JsonObject FindTechnician(int serwisantID) => ById(Technicians, "serwisantID", serwisantID);
        public JsonObject FindTechnicianByLogin(string login) =>
            Technicians.OfType<JsonObject>().FirstOrDefault(t => (string)t["login"] == login);
        public JsonObject FindJob(int zlecenieID) => ById(Jobs, "zlecenieID", zlecenieID);
        public List<JsonObject> JobsOf(int serwisantID) =>
            Jobs.OfType<JsonObject>().Where(j => Int(j["serwisantID"]) == serwisantID).ToList();

        /// <summary>The office deletes a job: it leaves <see cref="Jobs"/> and is listed in deletedJobs for its technician.</summary>
        public void DeleteJob(int zlecenieID)
        {
            var job = FindJob(zlecenieID);
            if (job == null) return;
            Jobs.Remove(job);
            DeletedJobs.Add(new JsonObject { ["zlecenieId"] = zlecenieID, ["serwisantID"] = Int(job["serwisantID"]) });
        }

        /// <summary>The rows of a top-level array whose property key equals id.</summary>
        public List<JsonObject> Where(string array, string key, int id) =>
            Arr(array).OfType<JsonObject>().Where(o => Int(o[key]) == id).ToList();

        internal static JsonObject ById(JsonArray a, string key, int id) =>
            a.OfType<JsonObject>().FirstOrDefault(o => Int(o[key]) == id);

        internal static int Int(JsonNode n)
        {
            if (n is not JsonValue v) return 0;
            if (v.TryGetValue(out int i)) return i;
            if (v.TryGetValue(out long l)) return (int)l;
            if (v.TryGetValue(out double d)) return (int)d;
            if (v.TryGetValue(out decimal m)) return (int)m;
            return v.TryGetValue(out string s) && int.TryParse(s, out i) ? i : 0;
        }

        internal static decimal Dec(JsonNode n)
        {
            if (n is not JsonValue v) return 0;
            if (v.TryGetValue(out decimal m)) return m;
            if (v.TryGetValue(out double d)) return (decimal)d;
            return v.TryGetValue(out string s) && decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out m) ? m : 0;
        }

        internal static DateTime? Date(JsonNode n)
        {
            string s = n is JsonValue v && v.TryGetValue(out string t) ? t : null;
            if (string.IsNullOrWhiteSpace(s)) return null;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return d;
            if (DateTime.TryParse(s, new CultureInfo("pl-PL"), DateTimeStyles.None, out d)) return d;
            return null;
        }

        static readonly Regex Relative = new Regex(@"^today(?:([+-]\d+))?(?: (\d{1,2}):(\d{2})(?::(\d{2}))?)?$");

        static void ResolveDates(JsonNode node)
        {
            if (node is JsonObject o)
                foreach (var key in o.Select(p => p.Key).ToList()) Resolve(o[key], v => o[key] = v);
            else if (node is JsonArray a)
                for (int i = 0; i < a.Count; i++) { int k = i; Resolve(a[k], v => a[k] = v); }
        }

        static void Resolve(JsonNode child, Action<JsonNode> set)
        {
            if (child is JsonValue v && v.TryGetValue(out string s) && Relative.Match(s) is { Success: true } m)
            {
                var d = DateTime.Today.AddDays(m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 0);
                if (m.Groups[2].Success)
                    d = d.AddHours(int.Parse(m.Groups[2].Value)).AddMinutes(int.Parse(m.Groups[3].Value))
                         .AddSeconds(m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0);
                set(JsonValue.Create(d.ToString(DateFormat, CultureInfo.InvariantCulture)));
            }
            else ResolveDates(child);
        }
    }
}
