// Stand-in for the office server: the work time sheet (clock in/out, breaks) and leave requests the app sends.
using System.Text.Json.Nodes;

namespace OfficeStandIn
{
    public static class WorkTimeEndpoints
    {
        /// <summary>
        /// worktimesheetsync: body {WorkTimeAPI: [...], LoaAPI: [...]}, all the rows the phone keeps.
        /// Each row is stored once: work time rows in "workTime" (same userID, CheckSum, status and
        /// startDate = the same row), leave requests in "leaveOfAbsence" (same userID, dates, reason
        /// and modified = the same request).
        /// </summary>
        public static void MapWorkTime(RouteGroupBuilder api, OfficeData d)
        {
            api.MapPost("worktimesheetsync", async (HttpRequest req) =>
            {
                using var reader = new StreamReader(req.Body);
                var text = await reader.ReadToEndAsync();
                if (string.IsNullOrWhiteSpace(text) || JsonNode.Parse(text) is not JsonObject body) return Results.BadRequest();
                lock (d.Sync)
                {
                    Store(d.Arr("workTime"), body["WorkTimeAPI"], "userID", "CheckSum", "status", "startDate");
                    Store(d.Arr("leaveOfAbsence"), body["LoaAPI"], "userID", "dateF", "dateT", "reeasonID", "modified");
                }
                return Results.Ok();
            });
        }

        static void Store(JsonArray stored, JsonNode sent, params string[] key)
        {
            foreach (var row in (sent as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                if (!stored.OfType<JsonObject>().Any(s => key.All(k => s[k]?.ToJsonString() == row[k]?.ToJsonString())))
                    stored.Add(row.DeepClone());
        }
    }
}
