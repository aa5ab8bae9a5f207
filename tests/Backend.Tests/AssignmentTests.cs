/*
 * Follows one assignment from start to finish. A teacher's course with an enrolled student gets an
 * assignment; a solution row then appears for the student, takes an answer file and a grade, and
 * each step leaves a notification. A second test checks that every lookup and update returns 404
 * for ids that do not exist. Both tests share the class's database.
 */
using System.Net;
using System.Net.Http.Json;
using static Backend.Tests.AppFixture;

namespace Backend.Tests;

public class AssignmentTests : IClassFixture<AppFixture>
{
    private readonly AppFixture fx;
    public AssignmentTests(AppFixture fx) => this.fx = fx;

    [Fact]
    public async Task Assignment_AnsweredAndGradedThroughSolutionRows()
    {
        // The student is enrolled before the assignment is posted, because the test expects the
        // assignment to produce a notification and a solution row for that student.
        var (teacher, course) = await fx.NewCourse("History");
        var student = await fx.NewUser("student");
        await fx.Enrol(student, course);

        var r = await fx.Client.PostAsync("/api/Assignment", Form(("CourseId", course), ("AssignmentTitle", "Essay"),
            ("AssignmentFile", Jpeg), ("CreatedBy", teacher)));
        Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        Assert.Contains("New assignment created: Essay", fx.Notes(student));
        // data[0] is the only assignment in this course.
        var listed = (await Json(await fx.Client.GetAsync($"/api/Assignment/GetAssignmentsByCourseId?CourseId={course}"))).GetProperty("data")[0];
        Assert.Equal("Essay", listed.GetProperty("assignmentTitle").GetString());

        var mine = (await Json(await fx.Client.GetAsync($"/api/assignmentdgree/GetAssignmentdgreeBystudantid?studantid={student}"))).GetProperty("data")[0];
        // The four fields are compared together as one tuple; the stored file comes back as a
        // base64 data URL with a jpeg prefix.
        Assert.Equal(("History", "Essay", "student name", "data:image/jpeg;base64," + Convert.ToBase64String(Jpeg)),
            (mine.GetProperty("courseTitle").GetString(), mine.GetProperty("assignmenttitle").GetString(),
             mine.GetProperty("fullname").GetString(), mine.GetProperty("assignmentfileImageBase64").GetString()));
        // selutionid is the key of the student's solution row; both the answer upload and the
        // grade use it.
        var solution = mine.GetProperty("selutionid").GetInt32();

        // The answer file goes as multipart form data, while the grade at UpdateGrade goes as
        // JSON.
        r = await fx.Client.PutAsync("/api/assignmentdgree/UpdateAnswerFile", Form(("selutionid", solution), ("answerfiel", Png)));
        Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        Assert.Contains("There is a student answering an assignment History", fx.Notes(teacher));
        r = await fx.Client.PutAsJsonAsync("/api/assignmentdgree/UpdateGrade", new { selutionid = solution, dgree = 9.5 });
        Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        // The grade 9.5 appears in the student's message as "9.5".
        Assert.Contains("I've got 9.5 in History", fx.Notes(student));

        // Both course listings must return the same row with the grade and the answer file, which
        // comes back under the same image/jpeg data URL prefix.
        foreach (var list in new[] { $"GetAssignmentdgreeByCourseId?CourseId={course}", $"GetAssignmentdgreeByCourseIdName?CourseId={course}" })
        {
            var row = (await Json(await fx.Client.GetAsync("/api/assignmentdgree/" + list))).GetProperty("data")[0];
            Assert.Equal((solution, 9.5m, "data:image/jpeg;base64," + Convert.ToBase64String(Png)),
                (row.GetProperty("selutionid").GetInt32(), row.GetProperty("dgree").GetDecimal(), row.GetProperty("answerfielImageBase64").GetString()));
        }
    }

    [Fact]
    public async Task UnknownCourseOrSolution_NotFound()
    {
        // 999999 is far above any id this class's database creates, so each query looks up
        // nothing.
        foreach (var query in new[] { "Assignment/GetAssignmentsByCourseId?CourseId=999999", "assignmentdgree/GetAssignmentdgreeByCourseId?CourseId=999999",
                     "assignmentdgree/GetAssignmentdgreeByCourseIdName?CourseId=999999", "assignmentdgree/GetAssignmentdgreeBystudantid?studantid=999999" })
            Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.GetAsync("/api/" + query)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.PutAsync("/api/assignmentdgree/UpdateAnswerFile", Form(("selutionid", 999999), ("answerfiel", Png)))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await fx.Client.PutAsJsonAsync("/api/assignmentdgree/UpdateGrade", new { selutionid = 999999, dgree = 1 })).StatusCode);
    }
}
