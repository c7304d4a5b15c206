// Stand-in for the two outside services the program calls, which cannot be reached here: the online
// scheduling service's appointment search (API v1, GET /appointments) and the chatbot service's user
// export (POST /chatapi/smartdash/public/getUsersJSON). One small loopback web service that filters the
// records of appointments.json and kbot-users.json, in a data folder, the way those servers filter theirs.
// Start: dotnet run --project stubs/Services [--urls http://127.0.0.1:5080]; settings STUB_DATA (the data
// folder, default stubs/data) and KBOT_TOKEN (the security token the export accepts).
using System.Text.Json;
using System.Text.Json.Nodes;

public static class ServicesStandIn
{
    public static void Main(string[] args)
    {
        int urls = Array.IndexOf(args, "--urls");
        Start(urls >= 0 ? args[urls + 1] : "http://127.0.0.1:5080", Environment.GetEnvironmentVariable("STUB_DATA") ?? "stubs/data").WaitForShutdown();
    }

    /// <summary>Starts the service on url (port 0 picks a free one: see the returned app's Urls).</summary>
    public static WebApplication Start(string url, string dataFolder)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        JsonArray Read(string file) => JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, file))).AsArray();

        app.MapGet("/api/v1/appointments", (HttpRequest request) =>
        {
            var query = request.Query;
            bool Matches(string key, Func<string, bool> test) => !query.ContainsKey(key) || test(query[key].ToString());
            bool Same(JsonNode apt, string field, string value) => string.Equals((string)apt[field], value, StringComparison.OrdinalIgnoreCase);
            var found = Read("appointments.json").Where(apt => !(bool)apt["canceled"]
                && Matches("minDate", day => DateTime.Parse((string)apt["date"]) >= DateTime.Parse(day))
                && Matches("maxDate", day => DateTime.Parse((string)apt["date"]) <= DateTime.Parse(day))
                && Matches("appointmentTypeID", id => apt["appointmentTypeID"].ToString() == id)
                && Matches("firstName", name => Same(apt, "firstName", name))
                && Matches("lastName", name => Same(apt, "lastName", name))
                && Matches("email", email => Same(apt, "email", email))
                && Matches("phone", phone => (string)apt["phone"] == phone))
                .Take(query.ContainsKey("max") ? int.Parse(query["max"].ToString()) : 100);
            return Results.Content(JsonSerializer.Serialize(found), "application/json");
        });

        app.MapPost("/chatapi/smartdash/public/getUsersJSON", (JsonObject body) =>
        {
            if ((string)body["securityToken"] != (Environment.GetEnvironmentVariable("KBOT_TOKEN") ?? ""))
            {
                return Results.Unauthorized();
            }
            var users = Read("kbot-users.json").Select(user => new JsonObject { ["map"] = user.DeepClone() });
            return Results.Content(new JsonObject { ["myArrayList"] = new JsonArray(users.ToArray<JsonNode>()) }.ToJsonString(), "application/json");
        });

        app.StartAsync().Wait();
        return app;
    }
}
