// Stand-in for the app's backend web API, which can't be had here. One address serves the paths of
// all three hosts the app names (api.fieldportal.example, cdn.fieldportal.example and
// api.payroll.example). Users, tasks, salaries, holidays and the newest version come from a seed
// file; all that the app changes is kept in memory while it runs.
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Server
{
    public static class ServerApp
    {
        public const string CdnBase = "https://cdn.fieldportal.example";

        /// <summary>
        /// Builds the server from command-line style arguments: --seed FILE (default seed.json
        /// beside the server) and --urls (default http://127.0.0.1:5080).
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");

            var seedPath = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), new JsonSerializerOptions(JsonSerializerDefaults.Web))
                ?? throw new InvalidOperationException("Empty seed file: " + seedPath);
            var state = new State(seed);
            builder.Services.AddSingleton(state);

            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                var path = context.Request.Path.Value ?? "";
                bool open = path.Equals("/api/Auth/Login", StringComparison.OrdinalIgnoreCase)
                    || path.Equals("/api/Dpmu/CheckAppVersion", StringComparison.OrdinalIgnoreCase)
                    || path.StartsWith("/uploads/", StringComparison.OrdinalIgnoreCase);
                if (!open)
                {
                    var header = context.Request.Headers.Authorization.ToString();
                    var user = header.StartsWith("Bearer ") ? state.UserOfToken(header["Bearer ".Length..].Trim()) : null;
                    if (user == null)
                    {
                        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                        return;
                    }
                    context.Items["user"] = user;
                }
                await next();
            });

            static SeedUser Me(HttpContext context) => (SeedUser)context.Items["user"]!;

            app.MapPost("/api/Auth/Login", (Credentials body) =>
            {
                var user = state.Login(body.Username, body.Password, out var token);
                if (user == null)
                    return Results.Json(new { Status = false, Message = "Invalid username or password" }, statusCode: 401);
                return Results.Json(new { Token = token, DPMUId = user.DpmuId, user.State, user.District, user.Zone, username = user.Username });
            });

            app.MapPost("/api/Dpmu/CheckAppVersion", (string? version, VersionBody? body) =>
            {
                var asked = body?.Version ?? version;
                bool newest = asked == seed.NewestVersion;
                return Results.Json(new
                {
                    Status = newest,
                    Message = newest ? "App is up to date" : "A new version is available",
                    Data = new { Version = seed.NewestVersion }
                });
            });

            app.MapGet("/api/Dpmu/GetDpmuTaskbyId", (HttpContext context) =>
            {
                var rows = state.Tasks(Me(context));
                return Results.Json(new { Status = true, Message = "Tasks found", Count = rows.Count, ListData = rows });
            });

            app.MapGet("/api/Dpmu/check-leaveHoliday/{id:int}", (HttpContext context) =>
            {
                var today = DateTime.Today;
                bool onLeave = state.Leaves(Me(context)).Any(l => l.ApprovalStatus != Leave.Rejected && l.From <= today && today <= l.To);
                bool holiday = seed.Holidays.Contains(today);
                return Results.Json(new { Status = true, Message = "Leave and holiday state", Data = new { IsOnLeave = onLeave, IsHoliday = holiday } });
            });

            app.MapGet("/api/Dpmu/GetTotalLeaves/{id:int}", (HttpContext context) =>
            {
                var days = state.Leaves(Me(context))
                    .Where(l => l.ApprovalStatus != Leave.Rejected)
                    .SelectMany(l => Enumerable.Range(0, (l.To - l.From).Days + 1).Select(d => l.From.AddDays(d)))
                    .Select(d => new { Date = Day(d), Imagetitle = "Leave" })
                    .ToList();
                return Results.Json(new { Status = true, Message = "Leave days", ListData = days });
            });

            app.MapGet("/api/Dpmu/Appliedleavedates/{id:int}", (HttpContext context) =>
            {
                var rows = state.Leaves(Me(context))
                    .Select(l => new { FromDate = Day(l.From), ToDate = Day(l.To), l.ApprovalStatus })
                    .ToList();
                return Results.Json(new { Status = true, Message = "Applied leaves", ListData = rows });
            });

            app.MapPost("/api/Dpmu/ApplyForLeave", (HttpContext context, LeaveBody body) =>
            {
                var (applied, message) = state.ApplyLeave(Me(context), body.FromDate.Date, body.ToDate.Date, body.Description, body.Remarks);
                return Results.Json(new { Status = applied, Message = message });
            });

            app.MapPost("/api/Dpmu/CancelLeave", (HttpContext context, LeaveBody body) =>
            {
                int removed = state.CancelLeaves(Me(context), body.FromDate.Date, body.ToDate.Date);
                if (removed == 0)
                    return Results.Json(new { Status = false, Message = "No leave found in the selected dates" }, statusCode: 404);
                return Results.Json(new { Status = true, Message = "Leave cancelled successfully" });
            });

            app.MapGet("/api/Dpmu/GetSalariesByDpmuId", (HttpContext context) =>
                Results.Json(new { Status = true, Message = "Salaries found", ListData = Me(context).Salaries }));

            app.MapGet("/api/Dpmu/GetSalaryPdf/{id:int}", (HttpContext context, int id) =>
            {
                var user = Me(context);
                var salary = user.Salaries.FirstOrDefault(s => s.Id == id);
                if (salary == null)
                    return Results.NotFound();
                var pdf = Pdf.OnePage(
                    "Salary slip",
                    $"Name: {user.Username} (DPMU {user.DpmuId})",
                    $"Period: {salary.SalaryPeriod}",
                    $"Net salary: {salary.NetSalary.ToString("N2", CultureInfo.InvariantCulture)}");
                return Results.File(pdf, "application/pdf", $"SalarySlip_{id}.pdf");
            });

            app.MapGet("/api/Dpmu/GetImageCheckInOut", (HttpContext context, string? imageTitle) =>
            {
                var record = state.Images(Me(context)).LastOrDefault(i =>
                    i.Datetime.Date == DateTime.Today && string.Equals(i.ImageTitle, imageTitle, StringComparison.OrdinalIgnoreCase));
                if (record == null)
                    return Results.Json(new { Status = false, Message = "No image recorded today" });
                return Results.Json(new { Status = true, Message = "Image found", Data = new { ImageUrl = record.Image } });
            });

            app.MapPost("/api/Dpmu/AddDPMUImage", (HttpContext context, ImageRecord body) =>
            {
                var user = Me(context);
                if (body.DpmuTaskid != null && user.Tasks.All(t => t.Id != body.DpmuTaskid))
                    return Results.Json(new { Status = false, Message = "Task not found" }, statusCode: 404);
                state.AddImage(user, body);
                return Results.Json(new { Status = true, Message = "Image added successfully" });
            });

            app.MapGet("/api/Dpmu/GetImagebyId", (HttpContext context, int taskId) =>
            {
                var record = state.Images(Me(context)).LastOrDefault(i => i.DpmuTaskid == taskId);
                if (record == null)
                    return Results.Json(new { Status = false, Message = "No image recorded for this task" });
                return Results.Json(new { Status = true, Message = "Image found", Data = new { ImageUrl = record.Image } });
            });

            app.MapPost("/api/UploadFile/UploadDPMUImage", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var file = form.Files.GetFile("file");
                if (file == null || file.Length == 0)
                    return Results.Json(new { Status = false, Message = "No file" }, statusCode: 400);
                using var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                var path = state.AddFile(Path.GetFileName(file.FileName), bytes.ToArray(), file.ContentType);
                return Results.Json(new { Status = true, Message = "File uploaded", Data = new { FileUrl = CdnBase + path, FilePath = path } });
            }).DisableAntiforgery();

            app.MapGet("/uploads/{id}/{name}", (string id, string name) =>
            {
                var file = state.File($"/uploads/{id}/{name}");
                return file == null ? Results.NotFound() : Results.File(file.Value.Bytes, file.Value.ContentType);
            });

            return app;
        }

        static string Day(DateTime date) => date.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
    }

    public record Credentials(string? Username, string? Password);
    public record VersionBody(string? Version);
    public record LeaveBody(DateTime FromDate, DateTime ToDate, string? Remarks, string? Description);

    public class ImageRecord
    {
        public string? Image { get; set; }
        public string? ImageTitle { get; set; }
        public string? Location { get; set; }
        public string? Remarks { get; set; }
        public DateTime Datetime { get; set; }
        public int? DpmuTaskid { get; set; }
    }

    public class Seed
    {
        public string NewestVersion { get; set; } = "";
        public List<DateTime> Holidays { get; set; } = new();
        public List<SeedUser> Users { get; set; } = new();
    }

    public class SeedUser
    {
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public int DpmuId { get; set; }
        public string? State { get; set; }
        public string? District { get; set; }
        public string? Zone { get; set; }
        public List<SeedTask> Tasks { get; set; } = new();
        public List<SeedSalary> Salaries { get; set; } = new();
    }

    public record SeedTask(int Id, string Discription);
    public record SeedSalary(int Id, string SalaryPeriod, decimal NetSalary);

    public class Leave
    {
        public const int Pending = 0, Rejected = 2;
        public DateTime From { get; init; }
        public DateTime To { get; init; }
        public int ApprovalStatus { get; set; }
        public string? Description { get; init; }
        public string? Remarks { get; init; }
    }

    /// <summary>
    /// What the app has changed since start: sessions, leaves, recorded images, finished tasks and
    /// uploaded files, per user.
    /// </summary>
    public class State
    {
        readonly Seed seed;
        readonly object gate = new();
        readonly Dictionary<string, SeedUser> tokens = new();
        readonly Dictionary<SeedUser, List<Leave>> leaves = new();
        readonly Dictionary<SeedUser, List<ImageRecord>> images = new();
        readonly Dictionary<string, (byte[] Bytes, string ContentType)> files = new();

        public State(Seed seed) => this.seed = seed;

        public SeedUser? Login(string? username, string? password, out string token)
        {
            token = "";
            var user = seed.Users.FirstOrDefault(u => u.Username == username && u.Password == password);
            if (user == null)
                return null;
            token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24));
            lock (gate) tokens[token] = user;
            return user;
        }

        public SeedUser? UserOfToken(string token)
        {
            lock (gate) return tokens.GetValueOrDefault(token);
        }

        public List<Leave> Leaves(SeedUser user)
        {
            lock (gate) return leaves.GetValueOrDefault(user)?.ToList() ?? new();
        }

        public List<ImageRecord> Images(SeedUser user)
        {
            lock (gate) return images.GetValueOrDefault(user)?.ToList() ?? new();
        }

        public List<object> Tasks(SeedUser user)
        {
            var done = Images(user).Select(i => i.DpmuTaskid).ToHashSet();
            return user.Tasks.Select(t => (object)new { t.Id, t.Discription, TaskStatus = done.Contains(t.Id) ? 1 : 0 }).ToList();
        }

        public (bool Applied, string Message) ApplyLeave(SeedUser user, DateTime from, DateTime to, string? description, string? remarks)
        {
            if (to < from)
                return (false, "The To date is before the From date");
            lock (gate)
            {
                var list = leaves.TryGetValue(user, out var l) ? l : leaves[user] = new();
                if (list.Any(x => x.ApprovalStatus != Leave.Rejected && x.From <= to && from <= x.To))
                    return (false, "Leave already exists for the selected dates");
                list.Add(new Leave { From = from, To = to, ApprovalStatus = Leave.Pending, Description = description, Remarks = remarks });
            }
            return (true, "Leave applied successfully");
        }

        public int CancelLeaves(SeedUser user, DateTime from, DateTime to)
        {
            lock (gate)
                return leaves.TryGetValue(user, out var list) ? list.RemoveAll(l => from <= l.From && l.To <= to) : 0;
        }

        public void AddImage(SeedUser user, ImageRecord record)
        {
            lock (gate)
                (images.TryGetValue(user, out var list) ? list : images[user] = new()).Add(record);
        }

        public string AddFile(string name, byte[] bytes, string? contentType)
        {
            var path = $"/uploads/{Guid.NewGuid():N}/{Uri.EscapeDataString(name)}";
            lock (gate) files[path] = (bytes, contentType ?? "application/octet-stream");
            return path;
        }

        public (byte[] Bytes, string ContentType)? File(string path)
        {
            lock (gate) return files.TryGetValue(path, out var file) ? file : null;
        }
    }

    /// <summary>
    /// Writes a one-page PDF with lines of text in Helvetica, enough for a payslip.
    /// </summary>
    public static class Pdf
    {
        public static byte[] OnePage(params string[] lines)
        {
            var text = new StringBuilder("BT /F1 14 Tf 72 760 Td 18 TL\n");
            foreach (var line in lines)
                text.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
            text.Append("ET");

            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                $"<< /Length {Encoding.Latin1.GetByteCount(text.ToString())} >>\nstream\n{text}\nendstream",
            };

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
