/*
 * Tests the course endpoints: creation with images and a per-teacher quota, reading all courses or
 * one, lists by creator in which an administrator sees every course, partial updates, live
 * sessions, and approval. The asserted status numbers are 1 for a new course, 2 for a started
 * session, 3 for an ended one, 4 for approved and 5 for rejected. Notifications go to enrolled
 * students or to the course's creator. CourseAcceptanceTests gets its own class, and so its own
 * database, because its setting changes the status every later course is created with.
 */
using System.Net;
using System.Text.Json;
using galvotro.Models;
using static Backend.Tests.AppFixture;

namespace Backend.Tests;

public class CoursesTests : IClassFixture<AppFixture>
{
    private readonly AppFixture fx;
    public CoursesTests(AppFixture fx) => this.fx = fx;

    /// <summary>
    /// Reads through a fresh scope, so the values are what the API saved, not cached entities.
    /// </summary>
    private Course Course(int id) => fx.Db(d => d.Courses.Find(id)!);

    /// <summary>
    /// Some course endpoints return a bare array and others wrap it in "data"; ValueKind picks
    /// whichever this response used. The optional client lets a logged-in admin make the call.
    /// </summary>
    private async Task<List<int>> Ids(string query, HttpClient? client = null)
    {
        var json = await Json(await (client ?? fx.Client).GetAsync("/api/Courses/" + query));
        var list = json.ValueKind == JsonValueKind.Array ? json : json.GetProperty("data");
        return list.EnumerateArray().Select(c => c.GetProperty("courseId").GetInt32()).ToList();
    }

    [Fact]
    public async Task CreateCourse_StoresItWithImages()
    {
        var (teacher, id) = await fx.NewCourse("Physics");
        var course = Course(id);
        // Status is 1 because this class's database has no CourseAcceptance row.
        Assert.Equal(("Physics", teacher, 1, new TimeSpan(10, 0, 0)), (course.CourseTitle, course.createdby, course.status!.Value, course.TimeFrom));
        Assert.Equal(Jpeg, course.ThumbnailImage);
        Assert.Equal(Png, course.InstructorPhoto);
    }

    [Fact]
    public async Task CreateCourse_UnknownCreatorAndQuota()
    {
        // A creator id that matches no user is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await fx.PostCourse(999999)).StatusCode);
        var teacher = await fx.NewUser("teacher", countofapprove: 1);
        Assert.Equal(HttpStatusCode.OK, (await fx.PostCourse(teacher)).StatusCode);
        // With countofapprove 1, the second post to "/api/Courses" gets 400, but the same form on
        // "/old" still succeeds, so the teacher ends up with two courses.
        Assert.Equal(HttpStatusCode.BadRequest, (await fx.PostCourse(teacher)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await fx.PostCourse(teacher, path: "/api/Courses/old")).StatusCode);
        Assert.Equal(2, fx.Db(d => d.Courses.Count(c => c.createdby == teacher)));
    }

    [Fact]
    public async Task ReadCourses_AllAndById()
    {
        var (teacher, id) = await fx.NewCourse();
        Assert.Contains(id, await Ids("GetAllCourses"));
        var one = (await Json(await fx.Client.GetAsync($"/api/Courses/GetCoursesByid?CourseId={id}"))).GetProperty("data");
        Assert.Equal(("Math", "data:image/jpeg;base64," + Convert.ToBase64String(Jpeg)),
            (one.GetProperty("courseTitle").GetString(), one.GetProperty("thumbnailImageBase64").GetString()));
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync("/api/Courses/GetCoursesByid?CourseId=999999")).StatusCode);
    }

    [Fact]
    public async Task CoursesByCreator_OwnForOthersAllForAdminAndNoEndedOnes()
    {
        var (teacher, mine) = await fx.NewCourse();
        var (_, others) = await fx.NewCourse();
        // Posted by the same teacher; the Single below needs "Ended" to be a unique title in this
        // database. Its status is then forced to 3 directly in the database.
        await fx.PostCourse(teacher, "Ended");
        var endedId = fx.Db(d => d.Courses.Single(c => c.CourseTitle == "Ended").CourseId);
        fx.Db(d => d.Courses.Find(endedId)!.status = 3);
        var admin = fx.NewAdmin();
        var asAdmin = await fx.LoggedIn(admin);

        // The teacher sees only their own course that has not ended; the OLD action below also
        // returns the ended one, in the order mine, endedId.
        Assert.Equal(new[] { mine }, await Ids($"GetCoursesByCreator?createdby={teacher}"));
        var all = await Ids($"GetCoursesByCreator?createdby={admin}", asAdmin);
        Assert.Contains(others, all);
        Assert.DoesNotContain(endedId, all);
        Assert.Equal(new[] { mine, endedId }, await Ids($"GetCoursesByCreatorOLD?createdby={teacher}"));
        Assert.Contains(endedId, await Ids($"GetCoursesByCreatorOLD?createdby={admin}", asAdmin));

        foreach (var action in new[] { "GetCoursesByCreator", "GetCoursesByCreatorOLD" })
        {
            // Missing createdby gives 400. An unknown id, the admin without a token, and a fresh
            // teacher with no courses each give 404.
            Assert.Equal(HttpStatusCode.BadRequest, (await fx.Client.GetAsync($"/api/Courses/{action}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync($"/api/Courses/{action}?createdby=999999")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync($"/api/Courses/{action}?createdby={admin}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync($"/api/Courses/{action}?createdby={await fx.NewUser("teacher")}")).StatusCode);
        }
    }

    [Fact]
    public async Task UpdateCourse_ChangesGivenFieldsOnly()
    {
        var (_, id) = await fx.NewCourse();
        // Only the title and the photo are sent; the other columns must keep the values PostCourse
        // gave them (instructor "T", price 5.5).
        var r = await fx.Client.PutAsync($"/api/Courses/updatecource?id={id}", Form(("CourseTitle", "Algebra"), ("InstructorPhoto", Jpeg)));
        Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        var course = Course(id);
        Assert.Equal(("Algebra", "T", 5.5m), (course.CourseTitle, course.InstructorName, course.Price));
        Assert.Equal(Jpeg, course.InstructorPhoto);
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.PutAsync("/api/Courses/updatecource?id=999999", Form(("CourseTitle", "x")))).StatusCode);
    }

    [Fact]
    public async Task LiveSession_StartsAndEndsWithNotesToEnrolledStudents()
    {
        var (_, id) = await fx.NewCourse("Chem");
        var student = await fx.NewUser("student");
        await fx.Enrol(student, id);

        // The duration from the query string appears in the message as "45 minutes".
        Assert.Equal(HttpStatusCode.NoContent, (await fx.Client.PutAsync($"/api/Courses/startSession?CourseId={id}&durationInMinutes=45", null)).StatusCode);
        Assert.Equal(2, Course(id).status);
        Assert.Contains("Chem class has started. Duration: 45 minutes ⏱", fx.Notes(student));
        // Only the notification is checked here, not the response status.
        await fx.Client.PutAsync($"/api/Courses/startSessionold?CourseId={id}", null);
        Assert.Contains("Chem class is start", fx.Notes(student));
        Assert.Equal(HttpStatusCode.NoContent, (await fx.Client.PutAsync($"/api/Courses/EndSession?CourseId={id}", null)).StatusCode);
        Assert.Equal(3, Course(id).status);
        Assert.Contains("Chem class is over", fx.Notes(student));
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.PutAsync("/api/Courses/startSession?CourseId=999999", null)).StatusCode);
    }

    [Fact]
    public async Task ApproveAndReject_SetStatusAndNotifyCreator()
    {
        var (teacher, id) = await fx.NewCourse();
        Assert.Equal(HttpStatusCode.NoContent, (await fx.Client.PutAsync($"/api/Courses/ApproveSession?CourseId={id}", null)).StatusCode);
        Assert.Equal(4, Course(id).status);
        Assert.Contains("Your application approved", fx.Notes(teacher));
        // Rejecting works on a course that was already approved, moving status from 4 to 5.
        Assert.Equal(HttpStatusCode.NoContent, (await fx.Client.PutAsync($"/api/Courses/RejectSession?CourseId={id}", null)).StatusCode);
        Assert.Equal(5, Course(id).status);
        Assert.Contains("Your application Rejected", fx.Notes(teacher));
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.PutAsync("/api/Courses/ApproveSession?CourseId=999999", null)).StatusCode);
    }
}

// The CourseAcceptance row 1 sets the status of every new course, so it has a database of its own.
public class CourseAcceptanceTests : IClassFixture<AppFixture>
{
    private readonly AppFixture fx;
    public CourseAcceptanceTests(AppFixture fx) => this.fx = fx;

    /// <summary>
    /// The first row added to a fresh table gets id 1, so this row is the acceptance row. Courses
    /// created through both routes then get status 4 instead of 1, and these are the only two
    /// courses in this database.
    /// </summary>
    [Fact]
    public async Task AcceptanceRowOneApprovesNewCourses()
    {
        fx.Db(d => d.CourseAcceptance.Add(new CourseAcceptance { acceptancestatus = 1 }));
        var (teacher, _) = await fx.NewCourse();
        (await fx.PostCourse(teacher, path: "/api/Courses/old")).EnsureSuccessStatusCode();
        Assert.Equal(new int?[] { 4, 4 }, fx.Db(d => d.Courses.Select(c => c.status).ToArray()));
    }
}
