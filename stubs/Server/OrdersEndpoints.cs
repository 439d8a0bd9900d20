// Stand-in for the office server: the part orders of jobs (sendpartorders, getpartorderslist), kept in
// the top-level array partOrders as ApiOrder nodes with their ApiOrderProductList.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace OfficeStandIn
{
    public static partial class OfficeServer
    {
        static void MapOrders(RouteGroupBuilder api, OfficeData d)
        {
            // Body: List<ApiOrder>. Each order is stored as sent (send = true, modified = now): a new one
            // (partOrderID 0) gets the next partOrderID and the number "ZAM/<partOrderID>/<year>", its
            // lines the next partOrderListIDs; one the office holds is replaced. Answer: the stored
            // orders, with the phone's phoneOrderID as sent.
            api.MapPost("sendpartorders", async (HttpRequest req) =>
            {
                if (await Body(req) is not JsonArray body) return Results.BadRequest();
                lock (d.Sync)
                {
                    var orders = d.Arr("partOrders");
                    var stored = new JsonArray();
                    foreach (var sent in body.OfType<JsonObject>())
                    {
                        var order = sent.DeepClone().AsObject();
                        int id = OfficeData.Int(order["partOrderID"]);
                        var old = id == 0 ? null : OfficeData.ById(orders, "partOrderID", id);
                        if (old == null)
                        {
                            id = orders.Select(o => OfficeData.Int(o["partOrderID"])).DefaultIfEmpty(0).Max() + 1;
                            order["partOrderID"] = id;
                            order["orderID"] = "ZAM/" + id + "/" + DateTime.Today.Year;
                        }
                        else orders.Remove(old);
                        order["send"] = true;
                        order["modified"] = OfficeData.Now();
                        var lines = order["ApiOrderProductList"] as JsonArray ?? new JsonArray();
                        order["ApiOrderProductList"] = lines;
                        int next = orders.SelectMany(o => o["ApiOrderProductList"] as JsonArray ?? new JsonArray()).Concat(lines)
                            .Select(l => OfficeData.Int(l?["partOrderListID"])).DefaultIfEmpty(0).Max();
                        foreach (var line in lines.OfType<JsonObject>())
                        {
                            line["partOrderID"] = id;
                            if (OfficeData.Int(line["partOrderListID"]) == 0) line["partOrderListID"] = ++next;
                        }
                        orders.Add(order);
                        stored.Add(order.DeepClone());
                    }
                    return Json(stored);
                }
            });

            // List<ApiOrder>: the part orders of the technician's jobs.
            api.MapGet("getpartorderslist", (int serwisantid) =>
            {
                lock (d.Sync)
                {
                    var jobs = d.JobsOf(serwisantid).Select(j => OfficeData.Int(j["zlecenieID"])).ToHashSet();
                    return Json(Copy(d.Arr("partOrders").Where(o => jobs.Contains(OfficeData.Int(o["zlecenieID"])))));
                }
            });
        }
    }
}
