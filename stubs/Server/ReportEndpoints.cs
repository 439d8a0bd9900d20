// Stand-in for the office server: the job's web report page (opened by the app's ReportGen) and
// the handover protocols (Ralvolix) the app sends.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace OfficeStandIn
{
    public static class ReportEndpoints
    {
        public static void MapReport(RouteGroupBuilder api, OfficeData d)
        {
            // The report page of a job of the company: the job as the office has it. SaveReport() is the
            // page's save, which the app calls from its "save" button.
            api.MapGet("reportgen", (int zlecenieID, int firmaID) =>
            {
                string page;
                lock (d.Sync)
                {
                    var job = d.FindJob(zlecenieID);
                    if (job == null || OfficeData.Int(job["FirmaID"]) != firmaID)
                        return Results.Content(Page("Brak raportu", "<p>Nie ma takiego zlecenia.</p>"), "text/html; charset=utf-8", Encoding.UTF8, 404);
                    var body = new StringBuilder();
                    body.Append("<h1>Raport serwisowy " + H(job["numerZlecenia"]) + "</h1>");
                    body.Append("<p>Firma: " + H(job["nazwaFirmy"]) + "</p>");
                    body.Append("<p>Adres: " + H(job["ulica"]) + ", " + H(job["kod"]) + " " + H(job["miasto"]) + "</p>");
                    body.Append("<p>Opis: " + H(job["opis"]) + "</p>");
                    body.Append("<p>Uwagi klienta: " + H(job["uwagkiKlienta"]) + "</p>");
                    body.Append("<p>Uwagi serwisanta: " + H(job["uwagiSerwisanta"]) + "</p>");
                    body.Append("<p id=\"stan\"></p>");
                    page = Page("Raport " + H(job["numerZlecenia"]), body.ToString());
                }
                return Results.Content(page, "text/html; charset=utf-8", Encoding.UTF8);
            });

            // Body: List<Ralvolix>; each is kept by its guid (a newer send replaces the older one).
            api.MapPost("ralvolix", async (HttpRequest req) =>
            {
                using var reader = new StreamReader(req.Body);
                if (JsonNode.Parse(await reader.ReadToEndAsync()) is not JsonArray rows) return Results.BadRequest();
                lock (d.Sync)
                {
                    var stored = d.Arr("ralvolix");
                    foreach (var row in rows.OfType<JsonObject>())
                    {
                        var old = stored.OfType<JsonObject>().FirstOrDefault(r => (string)r["guid"] == (string)row["guid"]);
                        if (old != null) stored.Remove(old);
                        stored.Add(row.DeepClone());
                    }
                }
                return Results.Ok();
            });
        }

        static string H(JsonNode n) => WebUtility.HtmlEncode(n?.ToString() ?? "");

        static string Page(string title, string body) =>
            "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + title + "</title>" +
            "<script>function SaveReport(){document.getElementById('stan').textContent='Raport zapisany';}</script>" +
            "</head><body>" + body + "</body></html>";
    }
}
