/*
 * Tests enrolment: creating a request notifies the course creator, lists come by student, by
 * creator or for an administrator, and approve or reject notifies the student. Enrolment status is
 * a string: "1" requested, "2" approved, "3" rejected. The student is enrolled in two courses from
 * different teachers, which shows that a creator's list is filtered while the admin's is not.
 */
using System.Net;
using static Backend.Tests.AppFixture;

namespace Backend.Tests;

public class EnrollTests : IClassFixture<AppFixture>
{
    private readonly AppFixture fx;
    public EnrollTests(AppFixture fx) => this.fx = fx;

    [Fact]
    public async Task Enrol_StoresRequestAndNotifiesCreator()
    {
        var (teacher, course) = await fx.NewCourse();
        var student = await fx.NewUser("student");
        var r = await fx.Client.PostAsync("/api/Enroll", Form(("studentid", student), ("courseid", course)));
        // The exact body shows the Response wrapper serialised with a lower-case "data" key.
        Assert.Equal("{\"data\":\"Enroll created successfully\"}", await r.Content.ReadAsStringAsync());
        Assert.Equal("1", fx.Db(d => d.Enroll.Single(e => e.studentid == student).status));
        Assert.Contains("A new student has enrolled in your course", fx.Notes(teacher));
    }

    [Fact]
    public async Task EnrolmentLists_ByStudentCreatorAndAdmin()
    {
        var (teacher, course) = await fx.NewCourse("Biology");
        var (_, other) = await fx.NewCourse("Other");
        var student = await fx.NewUser("student");
        var id = await fx.Enrol(student, course);
        var elsewhere = await fx.Enrol(student, other);

        // Rows come from the Enrollview join, so they carry the course title, the student's name,
        // and TimeFrom serialised as "10:00:00".
        var mine = (await Json(await fx.Client.GetAsync($"/api/Enroll/GetEnrollByStudentId?studentid={student}"))).GetProperty("data");
        var first = mine.EnumerateArray().Single(e => e.GetProperty("id").GetInt32() == id);
        Assert.Equal(("Biology", "student name", "10:00:00", course, "1"), (first.GetProperty("courseTitle").GetString(),
            first.GetProperty("fullname").GetString(), first.GetProperty("timefrom").GetString(), first.GetProperty("courseId").GetInt32(),
            first.GetProperty("status").GetString()));
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync("/api/Enroll/GetEnrollByStudentId?studentid=999999")).StatusCode);

        // Local helper that returns the enrolment ids from GetEnrollByStudentIdList for a query
        // string and an optional client.
        async Task<List<int>> List(string query, HttpClient? client = null) => (await Json(await (client ?? fx.Client).GetAsync("/api/Enroll/GetEnrollByStudentIdList?" + query)))
            .GetProperty("data").EnumerateArray().Select(e => e.GetProperty("id").GetInt32()).ToList();
        // The teacher's list holds only the enrolment in their own course, not the one in the
        // other teacher's course.
        Assert.Equal(new[] { id }, await List($"createdby={teacher}&userRole=teacher"));
        // Role "1" with createdby 0 returns every enrolment, but only with an admin token; the
        // same query made anonymously gets 404 below.
        var all = await List("createdby=0&userRole=1", await fx.LoggedIn(fx.NewAdmin()));
        Assert.Contains(id, all);
        Assert.Contains(elsewhere, all);
        // A creator id that matches no user gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync("/api/Enroll/GetEnrollByStudentIdList?createdby=999999&userRole=teacher")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync("/api/Enroll/GetEnrollByStudentIdList?createdby=0&userRole=1")).StatusCode);
    }

    [Fact]
    public async Task ApproveAndReject_SetStatusAndNotifyStudent()
    {
        var (_, course) = await fx.NewCourse("Art");
        var student = await fx.NewUser("student");
        var id = await fx.Enrol(student, course);

        Assert.Equal(HttpStatusCode.NoContent, (await fx.Client.PutAsync($"/api/Enroll/ApproveEnrollment?id={id}", null)).StatusCode);
        Assert.Equal("2", fx.Db(d => d.Enroll.Find(id)!.status));
        Assert.Contains("Your request to attend the Art class has been approved.", fx.Notes(student));
        // Rejecting follows approval on the same row, changing status from "2" to "3".
        Assert.Equal(HttpStatusCode.NoContent, (await fx.Client.PutAsync($"/api/Enroll/RejectEnrollment?id={id}", null)).StatusCode);
        Assert.Equal("3", fx.Db(d => d.Enroll.Find(id)!.status));
        Assert.Contains("Your request to attend the Art class has been rejected.", fx.Notes(student));
        // An unknown enrolment id gets 404.
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.PutAsync("/api/Enroll/RejectEnrollment?id=999999", null)).StatusCode);
    }
}
