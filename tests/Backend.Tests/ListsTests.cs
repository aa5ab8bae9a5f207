/*
 * Each test drives one controller over HTTP and checks the result through responses or the
 * fixture's Db helper. Applications are posted as multipart forms in which every text field is
 * filled from the college name, with an optional file part, and are then listed, filtered, read
 * back and downloaded. Favourites are checked to replace the student's whole set. The guardian,
 * issue and class tests cover empty and missing cases and duplicate or blank input, and the
 * classes test also covers renaming.
 */
using System.Net;
using System.Net.Http.Json;
using galvotro.Models;
using static Backend.Tests.AppFixture;

namespace Backend.Tests;

// Applications, favourite teachers, guardians, the issue list and classes.
public class ListsTests : IClassFixture<AppFixture>
{
    private readonly AppFixture fx;
    public ListsTests(AppFixture fx) => this.fx = fx;

    /// <summary>
    /// Every text field of the application form. Each one is filled with "&lt;field&gt; of
    /// &lt;college&gt;", so a value read back, for example "Signature of Arts", shows which
    /// application it came from.
    /// </summary>
    private static readonly string[] ApplicationFields =
    {
        "FullName", "Gender", "Nationality", "IDNumber", "Phone", "Email", "Address", "Job", "Degree", "University", "Major",
        "Grade", "DesiredCollege", "DesiredDepartment", "DesiredMajor", "DesiredDegree", "DesiredDegreeDetails", "StudySystem",
        "Dedication", "Funding", "ResearchTitle", "PreviousEnrollment", "PreviousDetails", "PreviousMajor", "PreviousDegree",
        "Ref1Name", "Ref1Job", "Ref1Degree", "Ref1Phone", "Ref1Address", "Ref2Name", "Ref2Job", "Ref2Degree", "Ref2Phone",
        "Ref2Address", "ApplicantName", "Signature"
    };

    private async Task<int> Apply(string college, byte[]? file = null)
    {
        // College is added separately with the bare name because the college filter matches on it;
        // Declaration is sent as "true".
        var form = Form(ApplicationFields.Select(f => (f, (object)(f + " of " + college))).Append(("College", college)).Append(("Declaration", "true")).ToArray());
        if (file != null)
        {
            // The file part's content type and name, image/png and scan.png, are what the download
            // endpoint later returns.
            var part = new ByteArrayContent(file);
            part.Headers.ContentType = new("image/png");
            form.Add(part, "files", "scan.png");
        }
        return (await Json(await fx.Client.PostAsync("/api/Applications/add", form))).GetProperty("id").GetInt32();
    }

    [Fact]
    public async Task Applications_StoredListedFilteredAndDownloaded()
    {
        var eng = await Apply("Engineering", Png);
        var arts = await Apply("Arts");

        // /api/Applications returns a bare array, so there is no "data" to unwrap.
        async Task<List<int>> Ids(string query) => (await Json(await fx.Client.GetAsync("/api/Applications" + query)))
            .EnumerateArray().Select(a => a.GetProperty("id").GetInt32()).ToList();
        // Both applications are listed in insertion order; ?college=Engineering leaves only the
        // first, and "/Old" returns the same pair.
        Assert.Equal(new[] { eng, arts }, await Ids(""));
        Assert.Equal(new[] { eng }, await Ids("?college=Engineering"));
        Assert.Equal(new[] { eng, arts }, await Ids("/Old"));
        // GetByid also returns an array, so [0] picks the one application.
        var one = (await Json(await fx.Client.GetAsync($"/api/Applications/GetByid?Id={arts}")))[0];
        Assert.Equal("Signature of Arts", one.GetProperty("signature").GetString());

        // The application's JSON lists its files, and the download route takes the file id from
        // there.
        var file = (await Json(await fx.Client.GetAsync($"/api/Applications/GetByid?Id={eng}")))[0].GetProperty("files")[0];
        var download = await fx.Client.GetAsync($"/api/Applications/download/{file.GetProperty("id").GetInt32()}");
        Assert.Equal(Png, await download.Content.ReadAsByteArrayAsync());
        Assert.Equal(("image/png", "scan.png"), (download.Content.Headers.ContentType!.MediaType, download.Content.Headers.ContentDisposition!.FileName));
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync("/api/Applications/download/999999")).StatusCode);
    }

    [Fact]
    public async Task Favorites_ListTeachersAndReplaceStudentsSet()
    {
        var teacher = await fx.NewUser("teacher");
        var second = await fx.NewUser("teacher");
        var student = await fx.NewUser("student");
        // Only users with the teacher role are listed, so the student's id is absent.
        var teachers = (await Json(await fx.Client.GetAsync("/api/Favorites/teachers"))).EnumerateArray().Select(t => t.GetProperty("id").GetInt32()).ToList();
        Assert.Contains(teacher, teachers);
        Assert.DoesNotContain(student, teachers);

        // The second post holds only the second teacher and replaces the set from the first post,
        // so only that id is left.
        await fx.Client.PostAsJsonAsync($"/api/Favorites/{student}", new[] { teacher, second });
        Assert.Equal(HttpStatusCode.OK, (await fx.Client.PostAsJsonAsync($"/api/Favorites/{student}", new[] { second })).StatusCode);
        Assert.Equal(new[] { second }, await fx.Client.GetFromJsonAsync<int[]>($"/api/Favorites/{student}"));
    }

    [Fact]
    public async Task Guardians_ListedAndReadById()
    {
        // While the guardian table is empty, the list returns 400 rather than an empty array; this
        // test adds the only guardian in this database.
        Assert.Equal(HttpStatusCode.BadRequest, (await fx.Client.GetAsync("/api/Guardians")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync("/api/Guardians/GetbyGuardianId?GuardianId=1")).StatusCode);
        // Added directly through Db because the test uses no create endpoint.
        var id = fx.Db(d => d.Guardians.Add(new Guardians { fullname = "Grace" })).Entity.Id;
        Assert.Equal("Grace", (await Json(await fx.Client.GetAsync("/api/Guardians"))).GetProperty("data")[0].GetProperty("fullname").GetString());
        Assert.Equal("Grace", (await Json(await fx.Client.GetAsync($"/api/Guardians/GetbyGuardianId?GuardianId={id}"))).GetProperty("data").GetProperty("fullname").GetString());
    }

    [Fact]
    public async Task Issues_CreateReadUpdateDelete()
    {
        // Creation returns 201 Created with the new issue, including its id, in the body.
        var r = await fx.Client.PostAsJsonAsync("/api/Issue", new { Title = "Crash", Description = "on start", Priority = Priority.High, IssueType = IssueType.Bug });
        Assert.Equal(HttpStatusCode.Created, r.StatusCode);
        var id = (await Json(r)).GetProperty("id").GetInt32();
        Assert.Contains(await fx.Client.GetFromJsonAsync<Issue[]>("/api/Issue") ?? [], i => i.Id == id);

        // The PUT body repeats the id that is in the route.
        r = await fx.Client.PutAsJsonAsync($"/api/Issue/{id}", new { Id = id, Title = "Crash fixed", Description = "-", Priority = Priority.Low, IssueType = IssueType.Bug });
        Assert.Equal(HttpStatusCode.NoContent, r.StatusCode);
        var issue = await fx.Client.GetFromJsonAsync<Issue>($"/api/Issue/id?id={id}");
        Assert.Equal(("Crash fixed", Priority.Low), (issue!.Title, issue.Priority));

        Assert.Equal(HttpStatusCode.NoContent, (await fx.Client.DeleteAsync($"/api/Issue/{id}")).StatusCode);
        // After deletion, both a read and a second delete of the same id give 404.
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync($"/api/Issue/id?id={id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.DeleteAsync($"/api/Issue/{id}")).StatusCode);
    }

    [Fact]
    public async Task Classes_CreateCheckedReadAndRenamed()
    {
        // A name of only whitespace gives 400, and a second "A1" gives 409 Conflict.
        Assert.Equal(HttpStatusCode.BadRequest, (await fx.Client.PostAsJsonAsync("/api/classes", new { name = " " })).StatusCode);
        var id = (await Json(await fx.Client.PostAsJsonAsync("/api/classes", new { name = "A1" }))).GetProperty("id").GetInt32();
        Assert.Equal(HttpStatusCode.Conflict, (await fx.Client.PostAsJsonAsync("/api/classes", new { name = "A1" })).StatusCode);

        Assert.Equal(HttpStatusCode.NoContent, (await fx.Client.PutAsJsonAsync($"/api/classes/{id}", new { name = "B1" })).StatusCode);
        Assert.Equal("B1", (await Json(await fx.Client.GetAsync($"/api/classes/{id}"))).GetProperty("data").GetProperty("name").GetString());
        var all = (await Json(await fx.Client.GetAsync("/api/classes/GetAllClasses"))).GetProperty("data");
        Assert.Contains(all.EnumerateArray(), c => c.GetProperty("name").GetString() == "B1");
        // Unknown ids give 404 on both read and rename.
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync("/api/classes/999999")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.PutAsJsonAsync("/api/classes/999999", new { name = "C" })).StatusCode);
    }
}
