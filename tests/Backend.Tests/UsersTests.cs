/*
 * Integration tests that drive the users HTTP API through the shared fixture's client and check
 * registration, JWT login, reads, per-creator student lists, partial updates with notifications,
 * and document uploads. Each test seeds users with fixture helpers (NewUser, NewAdmin, LoggedIn)
 * or by writing rows through fx.Db. It then calls the endpoints and checks status codes, JSON
 * bodies or database rows. The fixture's host and database carry over between tests, so most list
 * checks test membership, and exact keys are expected only under a freshly created creator.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using static Backend.Tests.AppFixture;

namespace Backend.Tests;

public class UsersTests : IClassFixture<AppFixture>
{
    /// <summary>
    /// One fixture instance is shared by every test in this class, so rows created by one test stay
    /// visible to the others.
    /// </summary>
    private readonly AppFixture fx;
    public UsersTests(AppFixture fx) => this.fx = fx;

    /// <summary>
    /// Registration payload in which only the email and password vary; later assertions rely on the
    /// fullname "Ann" and the default role "student".
    /// </summary>
    private object User(string email, string password = "pw") => new
    {
        Email = email, PasswordHash = password, UserRole = "student", phone = "1",
        fullname = "Ann", cratedby = "0", workplace = "w", skills = "s"
    };

    [Fact]
    public async Task Register_CreatesUser()
    {
        var r = await fx.Client.PostAsJsonAsync("/api/Users", User("ann@x"));
        Assert.Equal(HttpStatusCode.Created, r.StatusCode);
        var user = await Json(r);
        // The created user is echoed back, but the password hash must not be part of the JSON.
        Assert.False(user.TryGetProperty("passwordHash", out _));
        // Reading the row back from the database shows the user was stored, not only echoed.
        Assert.Equal("Ann", fx.Db(d => d.Users.Find(user.GetProperty("id").GetInt32())!.fullname));
    }

    [Fact]
    public async Task Register_RejectsBlankFieldsTakenEmailAndAdminsByOthers()
    {
        // Role value "1" may not be self-registered anonymously, which gives Forbidden, but a
        // logged-in admin may create it, which gives Created.
        var admin = new { Email = "boss@x", PasswordHash = "pw", UserRole = "1", phone = "1", fullname = "B", cratedby = "0", workplace = "w", skills = "s" };
        Assert.Equal(HttpStatusCode.Forbidden, (await fx.Client.PostAsJsonAsync("/api/Users", admin)).StatusCode);
        Assert.Equal(HttpStatusCode.Created, (await (await fx.LoggedIn(fx.NewAdmin())).PostAsJsonAsync("/api/Users", admin)).StatusCode);
        // Seeds the email; its response is ignored so the repeat below can expect Conflict.
        await fx.Client.PostAsJsonAsync("/api/Users", User("taken@x"));
        Assert.Equal(HttpStatusCode.Conflict, (await fx.Client.PostAsJsonAsync("/api/Users", User("taken@x"))).StatusCode);
        // An email of only whitespace counts as blank, as does the empty password on the next
        // line.
        Assert.Equal(HttpStatusCode.BadRequest, (await fx.Client.PostAsJsonAsync("/api/Users", User(" "))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await fx.Client.PostAsJsonAsync("/api/Users", User("b@x", ""))).StatusCode);
    }

    [Fact]
    public async Task Login_GivesSignedTokenOrFailure()
    {
        var id = (await Json(await fx.Client.PostAsJsonAsync("/api/Users", User("login@x", "secret")))).GetProperty("id").GetInt32();

        var answer = await Json(await fx.Client.PostAsJsonAsync("/api/Users/LoginUser", new { Email = "login@x", PasswordHash = "secret" }));
        Assert.Equal(id, answer.GetProperty("id").GetInt32());
        Assert.Equal("student", answer.GetProperty("role").GetString());
        Assert.Equal("Ann", answer.GetProperty("fullname").GetString());
        var config = fx.Factory.Services.GetRequiredService<IConfiguration>();
        // ValidateToken throws unless the signature, issuer, audience and lifetime all check out,
        // so reaching the next line proves the token is valid.
        new JwtSecurityTokenHandler().ValidateToken(answer.GetProperty("token").GetString(), new TokenValidationParameters
        {
            ValidIssuer = "localhost", ValidAudience = "localhost",
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["jwtConfig:key"]!))
        }, out var token);
        var jwt = (JwtSecurityToken)token;
        Assert.Equal("login@x", jwt.Claims.Single(c => c.Type == "Email").Value);
        // With a Duration of 60, the remaining lifetime must fall between 59 and 60 minutes; the
        // minute of slack covers time spent between issuing and checking.
        Assert.InRange(jwt.ValidTo - DateTime.UtcNow, TimeSpan.FromMinutes(int.Parse(config["jwtConfig:Duration"]!) - 1),
            TimeSpan.FromMinutes(int.Parse(config["jwtConfig:Duration"]!)));

        var wrong = await fx.Client.PostAsJsonAsync("/api/Users/LoginUser", new { Email = "login@x", PasswordHash = "nope" });
        // A wrong password is reported by the literal body "Failure"; the status code is not
        // asserted.
        Assert.Equal("Failure", await wrong.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ReadUsers_ByIdAllAndStudents()
    {
        var id = await fx.NewUser("student");
        var teacher = await fx.NewUser("teacher");
        // Single-user responses wrap the user in a "data" property.
        Assert.Equal(id, (await Json(await fx.Client.GetAsync($"/api/Users/{id}"))).GetProperty("data").GetProperty("id").GetInt32());
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync("/api/Users/999999")).StatusCode);
        foreach (var list in new[] { "GetAllUsers", "getstudent" })
        {
            var data = (await Json(await fx.Client.GetAsync("/api/Users/" + list))).GetProperty("data");
            Assert.Contains(data.EnumerateArray(), u => u.GetProperty("id").GetInt32() == id);
            // Neither list endpoint may expose password hashes.
            Assert.DoesNotContain(data.EnumerateArray(), u => u.TryGetProperty("passwordHash", out _));
        }
        // getstudent filters by role, so the teacher created above must be absent.
        Assert.DoesNotContain((await Json(await fx.Client.GetAsync("/api/Users/getstudent"))).GetProperty("data").EnumerateArray(),
            u => u.GetProperty("id").GetInt32() == teacher);
    }

    /// <summary>
    /// Maps each returned user id to its imageData string, which is null for JSON null. The
    /// optional client lets callers send the request as a logged-in user.
    /// </summary>
    private async Task<Dictionary<int, string?>> Students(string query, HttpClient? client = null)
    {
        var data = (await Json(await (client ?? fx.Client).GetAsync("/api/Users/" + query))).GetProperty("data");
        return data.EnumerateArray().ToDictionary(u => u.GetProperty("id").GetInt32(), u => u.GetProperty("imageData").GetString());
    }

    [Fact]
    public async Task StudentsOfCreator_OwnForOthersAllForMasterAdmin()
    {
        var teacher = await fx.NewUser("teacher");
        var admin = fx.NewAdmin();
        var mine = await fx.NewUser("student", teacher.ToString());
        // A student whose creator id matches no user here, used to show that the admin view spans
        // all creators.
        var other = await fx.NewUser("student", "424242");
        fx.Db(d => d.Users.Find(mine)!.img = Jpeg);

        var own = await Students($"getBycreatedby?createdby={teacher}");
        // The teacher is new, so exactly one student belongs to it.
        Assert.Equal(new[] { mine }, own.Keys);
        Assert.Equal("data:image/jpeg;base64," + Convert.ToBase64String(Jpeg), own[mine]);
        // Querying with the admin's own id while logged in as that admin returns students of every
        // creator, but not the teacher account.
        var all = await Students($"getBycreatedby?createdby={admin}", await fx.LoggedIn(admin));
        Assert.Contains(mine, all.Keys);
        Assert.Contains(other, all.Keys);
        Assert.DoesNotContain(teacher, all.Keys);

        // A missing createdby gives BadRequest; an unknown id, a student's id, or the admin id
        // without an admin login gives NotFound.
        Assert.Equal(HttpStatusCode.BadRequest, (await fx.Client.GetAsync("/api/Users/getBycreatedby")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync("/api/Users/getBycreatedby?createdby=999999")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync($"/api/Users/getBycreatedby?createdby={other}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync($"/api/Users/getBycreatedby?createdby={admin}")).StatusCode);
    }

    [Fact]
    public async Task StudentsOfCreatorOld_TypesImagesByFirstBytes()
    {
        var teacher = (await fx.NewUser("teacher")).ToString();
        // Byte-array keys compare by reference, so each entry is distinct. The last two entries
        // show that random bytes and a lone two-byte prefix both fall back to
        // application/octet-stream.
        var images = new Dictionary<byte[], string>
        {
            [Jpeg] = "image/jpeg", [Png] = "image/png", [Mp4] = "video/mp4",
            [new byte[] { 1, 2, 3, 4, 5 }] = "application/octet-stream", [new byte[] { 0xFF, 0xD8 }] = "application/octet-stream"
        };
        var ids = new Dictionary<int, string>();
        foreach (var (bytes, type) in images)
        {
            var id = await fx.NewUser("student", teacher);
            fx.Db(d => d.Users.Find(id)!.img = bytes);
            ids[id] = $"data:{type};base64,{Convert.ToBase64String(bytes)}";
        }
        // A student with no image must come back with a null imageData.
        var plain = await fx.NewUser("student", teacher);

        // This older endpoint takes its creator through the query parameter spelled cratedby.
        var students = await Students($"getBycreatedbyold?cratedby={teacher}");
        foreach (var (id, url) in ids) Assert.Equal(url, students[id]);
        Assert.Null(students[plain]);
        // A creator value that is not a number yields NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync("/api/Users/getBycreatedbyold?cratedby=nobody")).StatusCode);
    }

    [Fact]
    public async Task UpdateUser_ByItselfOrAnAdminChangesGivenFieldsAndNotifies()
    {
        var id = await fx.NewUser("teacher");
        var own = await fx.LoggedIn(id);
        var admin = await fx.LoggedIn(fx.NewAdmin());
        // The partial body changes only the listed fields; setting countofapprove to 7 also writes
        // a notification for that user.
        var r = await admin.PutAsJsonAsync($"/api/Users/{id}", new { fullname = "New", countofapprove = 7 });
        Assert.Equal(HttpStatusCode.NoContent, r.StatusCode);
        var user = fx.Db(d => d.Users.Find(id)!);
        // Fields missing from the body keep their previous values.
        Assert.Equal(("New", 7, "teacher", "1"), (user.fullname, user.countofapprove!.Value, user.UserRole, user.phone));
        Assert.Contains("The number of rooms has been increased to 7", fx.Notes(id));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PutAsJsonAsync("/api/Users/999999", new { fullname = "x" })).StatusCode);

        // A self-update may change the phone, but the userRole in the body is ignored and the role
        // stays teacher.
        await own.PutAsJsonAsync($"/api/Users/{id}", new { phone = "2", userRole = "1" });
        Assert.Equal(("2", "teacher"), fx.Db(d => (d.Users.Find(id)!.phone, d.Users.Find(id)!.UserRole)));
        // This update does not send countofapprove, so no second notification appears.
        Assert.Single(fx.Notes(id));
        // Any other user's email will do; earlier setup guarantees at least one more user exists.
        var taken = fx.Db(d => d.Users.First(u => u.Id != id).Email);
        Assert.Equal(HttpStatusCode.Conflict, (await own.PutAsJsonAsync($"/api/Users/{id}", new { Email = taken })).StatusCode);
        // Anonymous updates are Forbidden, as are updates to another user's ImageOnly endpoint.
        Assert.Equal(HttpStatusCode.Forbidden, (await fx.Client.PutAsJsonAsync($"/api/Users/{id}", new { phone = "3" })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await (await fx.LoggedIn(await fx.NewUser("teacher"))).PutAsync($"/api/Users/ImageOnly/{id}", Form(("phone", "3")))).StatusCode);

        // The multipart update stores the file bytes as the image and sets workplace and skills,
        // while leaving the fullname set earlier unchanged.
        r = await own.PutAsync($"/api/Users/ImageOnly/{id}", Form(("File", Png), ("workplace", "Lab"), ("skills", "C#")));
        Assert.Equal(HttpStatusCode.NoContent, r.StatusCode);
        user = fx.Db(d => d.Users.Find(id)!);
        Assert.Equal(Png, user.img);
        Assert.Equal(("Lab", "C#", "New"), (user.workplace, user.skills, user.fullname));
    }

    [Fact]
    public async Task Documents_StoredUnderUploadsAndListed()
    {
        var id = await fx.NewUser("student");
        // Both uploads reuse this name, so the server must give each stored file its own path.
        var name = $"{Guid.NewGuid()}.pdf";
        var form = Form(("userId", id), ("documentType", "cv"));
        form.Add(new ByteArrayContent(Png), "file", name);
        var doc = await Json(await fx.Client.PostAsync("/api/Users/UploadDocument", form));
        var path = doc.GetProperty("filePath").GetString()!;
        // Files land directly in the Uploads folder under the content root.
        Assert.Equal(Path.Combine(fx.Factory.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.IWebHostEnvironment>().ContentRootPath, "Uploads"), Path.GetDirectoryName(path));
        form = Form(("userId", id), ("documentType", "id"));
        form.Add(new ByteArrayContent(Jpeg), "file", name);
        var second = (await Json(await fx.Client.PostAsync("/api/Users/UploadDocument", form))).GetProperty("filePath").GetString()!;
        // The first file still holds its own bytes after the second upload with the same name.
        Assert.Equal(Png, File.ReadAllBytes(path));
        Assert.Equal(Jpeg, File.ReadAllBytes(second));
        // The stored files are deleted so the test leaves nothing in Uploads.
        File.Delete(path);
        File.Delete(second);

        var list = await Json(await fx.Client.GetAsync($"/api/Users/UploadDocument/{id}"));
        // The listing keeps the client's file name, and its first entry is the cv upload.
        Assert.Equal(("cv", name), (list[0].GetProperty("documentType").GetString(), list[0].GetProperty("fileName").GetString()));

        form = Form(("userId", id), ("documentType", "cv"));
        // A zero-length file is rejected with BadRequest.
        form.Add(new ByteArrayContent(Array.Empty<byte>()), "file", "empty.pdf");
        Assert.Equal(HttpStatusCode.BadRequest, (await fx.Client.PostAsync("/api/Users/UploadDocument", form)).StatusCode);
    }
}
