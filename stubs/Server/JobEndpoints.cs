// Stand-in for the office server: what the job screen asks besides the job sync (extra statuses,
// customers and departments, helpers, system names).
using System.Text.Json.Nodes;

namespace OfficeStandIn
{
    public static class JobEndpoints
    {
        static IResult json(JsonNode node, int status) => Results.Text(node.ToJsonString(), "application/json; charset=utf-8", null, status);

        public static void MapJob(RouteGroupBuilder api, OfficeData d)
        {
            // List<SelectList> {Text, Value = Guid} of the company's extra statuses.
            api.MapGet("pobierzextrastatusy", (int firmaid) =>
            {
                lock (d.Sync)
                    return json(new JsonArray(d.Where("extraStatuses", "firmaID", firmaid)
                        .Select(s => (JsonNode)new JsonObject { ["Text"] = (string)s["Text"], ["Value"] = (string)s["Value"] }).ToArray()), 200);
            });

            // changeStatusModel {jobID, workerID, extraID}: the job of that technician takes one of its
            // company's extra statuses (kept as extraStatusID, with a line in extraStatusLog); else 400.
            api.MapPost("changeextrastatus", async (HttpRequest req) =>
            {
                JsonNode body;
                using (var reader = new StreamReader(req.Body)) body = JsonNode.Parse(await reader.ReadToEndAsync());
                lock (d.Sync)
                {
                    var job = d.FindJob(OfficeData.Int(body?["jobID"]));
                    string extra = (string)body?["extraID"];
                    if (job == null || OfficeData.Int(job["serwisantID"]) != OfficeData.Int(body["workerID"])
                        || !d.Where("extraStatuses", "firmaID", OfficeData.Int(job["FirmaID"])).Any(s => string.Equals((string)s["Value"], extra, StringComparison.OrdinalIgnoreCase)))
                        return Results.BadRequest();
                    job["extraStatusID"] = extra;
                    d.Arr("extraStatusLog").Add(new JsonObject { ["zlecenieID"] = OfficeData.Int(job["zlecenieID"]), ["extraID"] = extra, ["data"] = OfficeData.Now() });
                    return Results.Ok();
                }
            });

            // {Klienci: List<Klient>, Departamenty: List<Departament>} of the company.
            api.MapGet("downloadusers", (int firmaid) =>
            {
                lock (d.Sync)
                    return json(new JsonObject
                    {
                        ["Klienci"] = new JsonArray(d.Where("klienci", "firmaID", firmaid).Select(k => k.DeepClone()).ToArray()),
                        ["Departamenty"] = new JsonArray(d.Where("departamenty", "firmaID", firmaid).Select(k => k.DeepClone()).ToArray()),
                    }, 200);
            });

            api.MapGet("downloadklientid", (int id) =>
            {
                lock (d.Sync)
                {
                    var klient = d.Where("klienci", "ID", id).FirstOrDefault();
                    return klient == null ? Results.NotFound() : json(klient.DeepClone(), 200);
                }
            });

            // List<Pomoc> of the company.
            api.MapGet("pobierzpomocnikow", (int firmaid) =>
            {
                lock (d.Sync) return json(new JsonArray(d.Where("pomocnicy", "firmaID", firmaid).Select(p => p.DeepClone()).ToArray()), 200);
            });

            // List<NazwaWpisana> the office keeps for the company of the job.
            api.MapGet("downloadzleceniename", (int zlecenieid) =>
            {
                lock (d.Sync)
                {
                    var job = d.FindJob(zlecenieid);
                    if (job == null) return Results.NotFound();
                    return json(new JsonArray(d.Where("nazwySystemow", "firma", OfficeData.Int(job["FirmaID"])).Select(n => n.DeepClone()).ToArray()), 200);
                }
            });
        }
    }
}
