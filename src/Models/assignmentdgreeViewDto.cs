/*
 * Flattens an assignmentdgree row together with the course title, assignment title and full name,
 * and carries both files as Base64 strings.
 */
namespace galvotro.Models
{
    public class assignmentdgreeViewDto
    {
        public int courseid { get; set; }
        public string CourseTitle { get; set; }
        public int status { get; set; }

        public decimal? dgree { get; set; }
        public string fullname { get; set; }
        public int selutionid { get; set; }
        public string Assignmenttitle { get; set; }
        public string AssignmentfileImageBase64 { get; set; }
        public string answerfielImageBase64 { get; set; }
        public int? studantid { get; set; }
    }
}
