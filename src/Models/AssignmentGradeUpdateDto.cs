/*
 * Carries a nullable decimal grade and an optional course id for one selutionid.
 */
namespace galvotro.Models
{
    // Models/AssignmentGradeUpdateDto.cs
    public class AssignmentGradeUpdateDto
    {
        public int selutionid { get; set; }
        public decimal? dgree { get; set; }
        public int? courseid { get; set; }
    }
}
