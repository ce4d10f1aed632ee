// Stand-in replacement of the HR server: serves the app's protocol, and keeps its state (phones,
// area tags, attendance events, the employees' shifts) in one JSON data file, saved on each change.
// Settings: --urls (loopback), --key (default "administrator"), --data (default hr_data.json; a
// missing file starts from sample_data.json).
using System.Text.Json;
using MauiTest;

namespace hr_server;

public record hr_event(int employee, int area, int dir, DateTimeOffset time, bool offline);

public class hr_data
{
    public Dictionary<int, string> employees { get; set; } = new Dictionary<int, string>();
    public Dictionary<long, int> phones { get; set; } = new Dictionary<long, int>();
    public Dictionary<int, int> tags { get; set; } = new Dictionary<int, int>();
    public List<hr_event> events { get; set; } = new List<hr_event>();
    public Dictionary<int, List<Shift>> shifts { get; set; } = new Dictionary<int, List<Shift>>();
}

public static class hr_service
{
    // The app encodes offline records with this many offset bits.
    const int offset_bits = 21;

    public static void Main(string[] args)
    {
        WebApplication app = build(args);
        app.Start();
        Console.WriteLine("HR server on " + string.Join(", ", app.Urls));
        app.WaitForShutdown();
    }

    public static WebApplication build(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        string key = app.Configuration["key"] ?? "administrator";
        string path = app.Configuration["data"] ?? "hr_data.json";
        hr_data data = JsonSerializer.Deserialize<hr_data>(File.ReadAllText(File.Exists(path) ? path : Path.Combine(AppContext.BaseDirectory, "sample_data.json")))!;
        Encoder encoder = new Encoder(key);

        IResult save(string message)
        {
            File.WriteAllText(path, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
            return Results.Text(message);
        }
        IResult refuse(string reason) => Results.Text(reason, statusCode: 400);
        IResult clock(long ptid, int rfid, int dir, DateTimeOffset time, bool offline)
        {
            if (!data.phones.TryGetValue(ptid, out int employee)) return refuse("Uređaj nije prijavljen na sistem");
            if (!data.tags.TryGetValue(rfid, out int area)) return refuse($"RFID {rfid} nije tag oblasti");
            data.events.Add(new hr_event(employee, area, dir, time, offline));
            return save("OK");
        }

        app.Use(async (context, next) =>
        {
            if (context.Request.Headers["X-HR-Key"] != key)
            {
                context.Response.StatusCode = 401;
                await context.Response.WriteAsync("Pogrešan ključ");
            }
            else
            {
                await next();
            }
            Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
        });
        app.MapPost("/transaction", (long ptid, int rfid, int dir) =>
        {
            lock (data) return clock(ptid, rfid, dir, DateTimeOffset.Now, false);
        });
        app.MapPost("/transaction/record", (long ptid, int rfid, int dir, int dt, int ofst) =>
        {
            DateTime local = new DateTime(2000, 1, 1).AddSeconds(dt);
            DateTimeOffset time = new DateTimeOffset(local, TimeSpan.FromMinutes(encoder.encode32(ofst, offset_bits, false)));
            lock (data) return clock(encoder.encode64(ptid, offset_bits, false), encoder.encode32(rfid, offset_bits, false), encoder.encode32(dir, offset_bits, false), time, true);
        });
        app.MapGet("/schedule", (int emp, int month, int year) =>
        {
            lock (data)
            {
                if (!data.employees.ContainsKey(emp)) return Results.Text($"Nepoznat zaposleni {emp}", statusCode: 404);
                Shift[] shifts = data.shifts.GetValueOrDefault(emp, new List<Shift>()).Where(s => s.Start.Year == year && s.Start.Month == month).OrderBy(s => s.Start).ToArray();
                return Results.Text(JsonSerializer.Serialize(new hr_schedule { month = month, year = year, Shifts = shifts }), "application/json");
            }
        });
        app.MapPost("/phone", (int emp, long ptid) =>
        {
            lock (data)
            {
                if (!data.employees.TryGetValue(emp, out string? name)) return refuse($"Nepoznat zaposleni {emp}");
                data.phones[ptid] = emp;
                return save($"Uređaj prijavljen za zaposlenog {emp} ({name})");
            }
        });
        app.MapPost("/phone/remove", (long ptid) =>
        {
            lock (data) return data.phones.Remove(ptid) ? save("Uređaj odjavljen") : refuse("Uređaj nije prijavljen na sistem");
        });
        app.MapPost("/rfid", (int area, int rfid) =>
        {
            lock (data)
            {
                data.tags[rfid] = area;
                return save($"RFID {rfid} dodat oblasti {area}");
            }
        });
        app.MapPost("/rfid/remove", (int rfid) =>
        {
            lock (data) return data.tags.Remove(rfid) ? save($"RFID {rfid} izbrisan iz sistema") : refuse($"RFID {rfid} nije u sistemu");
        });
        return app;
    }
}
