// Stand-in for Google's geocoding API (maps.googleapis.com, maps.google.com): the places a test puts
// in, found by PIN code or by the nearest coordinates.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;

namespace StandIn
{
    public static class Google
    {
        record Place(string Pin, double Lat, double Lng, string Address);

        static readonly ConcurrentDictionary<string, Place> Places = new();

        static IResult Found(Place place) => place == null
            ? Results.Json(new { results = Array.Empty<object>(), status = "ZERO_RESULTS" })
            : Results.Json(new { results = new[] { new { formatted_address = place.Address, geometry = new { location = new { lat = place.Lat, lng = place.Lng } } } }, status = "OK" });

        public static void Map(WebApplication app)
        {
            app.MapPost("/_stand-in/google/places", async (HttpRequest request) =>
            {
                var body = await Shared.ReadJson(request);
                Places[(string)body["pin"]] = new Place((string)body["pin"], (double)body["lat"], (double)body["lng"], (string)body["formatted_address"]);
                return Results.Ok();
            });

            app.MapGet("/maps/api/geocode/json", (HttpRequest request) =>
            {
                // Any non-blank key passes here, whereas Google also rejects keys that are not
                // valid.
                if (string.IsNullOrWhiteSpace(request.Query["key"]))
                    return Results.Json(new { error_message = "You must use an API key to authenticate each request.", results = Array.Empty<object>(), status = "REQUEST_DENIED" });
                string latlng = request.Query["latlng"];
                if (string.IsNullOrEmpty(latlng))
                    return Found(Places.TryGetValue(request.Query["address"].ToString(), out var byPin) ? byPin : null);
                var parts = latlng.Split(',');
                if (parts.Length != 2 || !double.TryParse(parts[0], CultureInfo.InvariantCulture, out var lat) || !double.TryParse(parts[1], CultureInfo.InvariantCulture, out var lng))
                    return Results.Json(new { error_message = "Invalid request. Invalid 'latlng' parameter.", results = Array.Empty<object>(), status = "INVALID_REQUEST" });
                var nearest = Places.Values.OrderBy(p => Math.Pow(p.Lat - lat, 2) + Math.Pow(p.Lng - lng, 2)).FirstOrDefault(p => Math.Abs(p.Lat - lat) < 0.05 && Math.Abs(p.Lng - lng) < 0.05);
                return Found(nearest);
            }).RequireHost("maps.googleapis.com", "maps.google.com");
        }
    }
}
