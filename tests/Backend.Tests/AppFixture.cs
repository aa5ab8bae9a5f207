/*
 * Hosts the web application in process on a temporary SQLite file and gives tests one anonymous
 * HTTP client, plus helpers that work either through the API or directly on the database. The
 * helpers build on each other: NewCourse calls NewUser, then PostCourse, then reads the new id
 * back through Db; LoggedIn reads the email through Db and then calls the login endpoint. Db opens
 * a new scope on each call and saves after the delegate runs, so one lambda can read, add or
 * change rows. Dispose has to stop the host and release pooled connections before it deletes the
 * file.
 */
using System.Net.Http.Json;
using System.Text.Json;
using galvotro.Data;
using galvotro.Models;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace Backend.Tests;

// The program as its Main builds it, on a fresh SQLite file for each test class.
public class AppFixture : IDisposable
{
    /// <summary>
    /// Fixed byte arrays sent as file uploads; tests compare stored columns and base64 strings
    /// against them byte for byte.
    /// </summary>
    public static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4 };
    public static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
    public static readonly byte[] Mp4 = { 0, 0, 0, 0x18, 0x66, 0x74, 0x79, 0x70 };

    /// <summary>
    /// A Guid in the name gives each fixture, and so each test class, its own database file, so
    /// classes that run in parallel never share rows.
    /// </summary>
    private readonly string path = Path.Combine(Path.GetTempPath(), $"backend-{Guid.NewGuid()}.db");
    internal readonly WebApplicationFactory<Program> Factory;
    public readonly HttpClient Client;

    public AppFixture()
    {
        // Overrides the ConnectionStrings:Sqlite setting with the temporary file before the host
        // is built; the host starts on the first CreateClient call.
        Factory = new WebApplicationFactory<Program>()
            .WithWebHostBuilder(b => b.UseSetting("ConnectionStrings:Sqlite", $"Data Source={path}"));
        Client = Factory.CreateClient();
    }

    /// <summary>
    /// SaveChanges runs before the result is returned, so an EntityEntry returned from Add already
    /// holds its generated Id (NewAdmin relies on this). The new scope per call means the context
    /// tracks no entities from earlier calls.
    /// </summary>
    public T Db<T>(Func<IssueDbContext, T> read)
    {
        using var scope = Factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IssueDbContext>();
        var result = read(db);
        db.SaveChanges();
        return result;
    }

    /// <summary>
    /// Notifications keep the recipient's user id in UserName, so this returns the message texts
    /// sent to that user.
    /// </summary>
    public List<string> Notes(int? user) =>
        Db(d => d.Notifications.Where(n => n.UserName == user).Select(n => n.Message).ToList());

    /// <summary>
    /// A new Guid email keeps each user unique in the shared database. fullname becomes role plus "
    /// name", for example "student name", which the tests assert. countofapprove stays null unless
    /// a caller passes it.
    /// </summary>
    public async Task<int> NewUser(string role, string cratedby = "0", int? countofapprove = null)
    {
        var r = await Client.PostAsJsonAsync("/api/Users", new
        {
            Email = $"{Guid.NewGuid()}@x", PasswordHash = "pw", UserRole = role, phone = "1",
            fullname = role + " name", cratedby, workplace = "w", skills = "s", countofapprove
        });
        return (await Json(r)).GetProperty("id").GetInt32();
    }

    // No one registers an administrator without being one: the first is made in the database.
    public int NewAdmin() => Db(d => d.Users.Add(new Users
    {
        Email = $"{Guid.NewGuid()}@x", PasswordHash = "pw", UserRole = "1", phone = "1", fullname = "admin", cratedby = "0", workplace = "w", skills = "s"
    })).Entity.Id;

    // A client that sends the token the user got at log-in, as the front end does.
    public async Task<HttpClient> LoggedIn(int id)
    {
        // The email is read from the database because NewUser returns only the id. The password
        // "pw" matches both NewUser and NewAdmin.
        var login = new { Email = Db(d => d.Users.Find(id)!.Email), PasswordHash = "pw" };
        // Json throws on a failed login, so a refused login stops the test here and never yields a
        // client without a token.
        var token = (await Json(await Client.PostAsJsonAsync("/api/Users/LoginUser", login))).GetProperty("token").GetString();
        // A separate client carries the token, so requests made on the shared Client stay
        // anonymous.
        var client = Factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new("Bearer", token);
        return client;
    }

    /// <summary>
    /// Sent as a multipart form; the two byte arrays become file parts through Form. path lets
    /// tests post the same form to "/api/Courses/old". TimeFrom "10:00:00" comes back as
    /// TimeSpan(10, 0, 0) and as the string "10:00:00".
    /// </summary>
    public Task<HttpResponseMessage> PostCourse(int createdby, string title = "Math", string path = "/api/Courses") =>
        Client.PostAsync(path, Form(("InstructorName", "T"), ("CourseTitle", title), ("Enrollments", 10),
            ("Price", "5.5"), ("PriceIncludesTax", "true"), ("DateFrom", "2026-12-20"), ("DateTo", "2026-12-30"),
            ("TimeFrom", "10:00:00"), ("TimeTo", "11:00:00"), ("ThumbnailImage", Jpeg), ("InstructorPhoto", Png),
            ("createdby", createdby)));

    // A teacher with one course: returns the teacher's and the course's ids.
    public async Task<(int teacher, int course)> NewCourse(string title = "Math")
    {
        // With countofapprove 1 a second course is refused (see CoursesTests), so 5 leaves room
        // for extra courses by the same teacher.
        var teacher = await NewUser("teacher", countofapprove: 5);
        (await PostCourse(teacher, title)).EnsureSuccessStatusCode();
        // Single holds because a freshly created teacher owns exactly this one course.
        return (teacher, Db(d => d.Courses.Single(c => c.createdby == teacher).CourseId));
    }

    public async Task<int> Enrol(int student, int course)
    {
        (await Client.PostAsync("/api/Enroll", Form(("studentid", student), ("courseid", course)))).EnsureSuccessStatusCode();
        // Single throws if the same student is enrolled twice in the same course.
        return Db(d => d.Enroll.Single(e => e.studentid == student && e.courseid == course).id);
    }

    /// <summary>
    /// Byte arrays become file parts named after the field plus ".bin" with an octet-stream type.
    /// Any other value is sent as text through ToString, so 10 becomes "10".
    /// </summary>
    public static MultipartFormDataContent Form(params (string Name, object Value)[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields)
        {
            if (value is byte[] bytes)
            {
                var file = new ByteArrayContent(bytes);
                file.Headers.ContentType = new("application/octet-stream");
                form.Add(file, name, name + ".bin");
            }
            else form.Add(new StringContent(value.ToString()!), name);
        }
        return form;
    }

    /// <summary>
    /// EnsureSuccessStatusCode throws before the body is read, so every caller treats a non-success
    /// status as a test failure.
    /// </summary>
    public static async Task<JsonElement> Json(HttpResponseMessage r)
    {
        r.EnsureSuccessStatusCode();
        return await r.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// Disposing the factory stops the host first. Clearing the SQLite pools then closes
    /// connections that could still hold the file open and make File.Delete fail.
    /// </summary>
    public void Dispose()
    {
        Factory.Dispose();
        SqliteConnection.ClearAllPools();
        File.Delete(path);
    }
}
