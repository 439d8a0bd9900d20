// Stand-in for the office server: the technician's positions, error reports, the office
// notifications the phone asks for and the text messages it sends.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace OfficeStandIn
{
    public static partial class OfficeServer
    {
        static void MapTracking(RouteGroupBuilder api, OfficeData d)
        {
            // PozycjaGPS {latid, longt, serwsantid, firmaID, data (ticks), provider}: kept for the map.
            api.MapPost("wyslijpozycjegps", async (HttpRequest req) =>
            {
                var p = (await Body(req))?.AsObject();
                if (p == null) return Results.BadRequest();
                lock (d.Sync)
                {
                    var t = d.FindTechnician(OfficeData.Int(p["serwsantid"]));
                    d.Arr("gpsPositions").Add(new JsonObject
                    {
                        ["serwisantID"] = OfficeData.Int(p["serwsantid"]),
                        ["firmaID"] = OfficeData.Int(p["firmaID"]),
                        ["lat"] = (double)p["latid"],
                        ["lng"] = (double)p["longt"],
                        ["name"] = t == null ? "" : $"{t["imie"]} {t["nazwisko"]}",
                        ["data"] = OfficeData.Now(),
                    });
                }
                return Results.Ok();
            });

            api.MapPost("logowanieerror", async (HttpRequest req) =>
            {
                var e = await Body(req);
                lock (d.Sync) d.Arr("errors").Add(e);
                return Results.Ok();
            });

            // Powiadomienie {firmaID, rodzaj, workerid}: a notification the office sends its people.
            api.MapPost("sendcustomnotifications", async (HttpRequest req) =>
            {
                var n = await Body(req);
                lock (d.Sync) d.Arr("notifications").Add(n);
                return Results.Ok();
            });

            // Content {value = Compress(TextMessages JSON)}: a queued text message, kept in textMessages.
            api.MapPost("uploadtextmessage", async (HttpRequest req) =>
            {
                JsonObject m;
                try { m = JobSync.Unwrap(await Body(req)); }
                catch (Exception e) { return Results.BadRequest("error: " + e.Message); }
                lock (d.Sync) d.Arr("textMessages").Add(m);
                return Results.Ok();
            });
        }
    }
}
