// Stand-in for the office server: the technicians' map (gpscords), the knowledge base and the
// customer's history of past visits with their pictures.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace OfficeStandIn
{
    public static partial class OfficeServer
    {
        static void MapMap(WebApplication app, RouteGroupBuilder api, OfficeData d)
        {
            // key = the device's push token, known from technicians[].token. Answer: List<GoogleMapAPI>
            // {lat, lng, name, data}, the last position each technician of that company sent
            // (gpsPositions); an unknown key -> 401.
            api.MapGet("gpscords", (string key) =>
            {
                lock (d.Sync)
                {
                    var me = d.Technicians.OfType<JsonObject>().FirstOrDefault(t => !string.IsNullOrEmpty(key) && (string)t["token"] == key);
                    if (me == null) return Results.Unauthorized();
                    int firma = OfficeData.Int(me["firmaid"]);
                    var positions = new JsonArray();
                    foreach (var tech in d.Technicians.OfType<JsonObject>().Where(t => OfficeData.Int(t["firmaid"]) == firma))
                    {
                        var last = d.Where("gpsPositions", "serwisantID", OfficeData.Int(tech["serwisantID"]))
                            .OrderBy(p => OfficeData.Date(p["data"])).LastOrDefault();
                        if (last == null) continue;
                        positions.Add(new JsonObject
                        {
                            ["lat"] = last["lat"]?.DeepClone(),
                            ["lng"] = last["lng"]?.DeepClone(),
                            ["name"] = (string)last["name"] ?? $"{tech["imie"]} {tech["nazwisko"]}",
                            ["data"] = last["data"]?.DeepClone(),
                        });
                    }
                    return Json(positions);
                }
            });

            // List<knowledgeBaseAPI> {name, body, files [{fileName, fileUrl}]} of the company.
            api.MapGet("getknowledgebase", (int firmaid) => { lock (d.Sync) return Json(Copy(d.Where("knowledgeBase", "firmaID", firmaid))); });

            // List<ListaDzienHistoria>: the past visits (history) of the job's customer, the one with the
            // job's company and name, newest first; an unknown job -> 404. A picture's relative FileUrl
            // (historia/<file>) is answered as its address on this server.
            api.MapGet("pobierzhistorie", (int zlecenieID, HttpRequest req) =>
            {
                lock (d.Sync)
                {
                    var job = d.FindJob(zlecenieID);
                    if (job == null) return Results.NotFound();
                    var visits = Copy(d.Where("history", "FirmaID", OfficeData.Int(job["FirmaID"]))
                        .Where(h => (string)h["Firma"] == (string)job["nazwaFirmy"])
                        .OrderByDescending(h => OfficeData.Date(h["data"])));
                    foreach (var pic in visits.SelectMany(h => h["pictures"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                        if (!Uri.IsWellFormedUriString((string)pic["FileUrl"], UriKind.Absolute))
                            pic["FileUrl"] = $"{req.Scheme}://{req.Host}/{pic["FileUrl"]}";
                    return Json(visits);
                }
            });

            // The history's pictures: the files beside data.json.
            app.MapGet("historia/{file}", (string file) =>
            {
                var path = Path.Combine(d.Folder, Path.GetFileName(file));
                return File.Exists(path) ? Results.File(path, "image/jpeg") : Results.NotFound();
            });
        }
    }
}
