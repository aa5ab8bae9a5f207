/*
 * Stores a row keyed by selutionid that links a student, an assignment and a course, with a
 * status, a nullable grade and two optional files as bytes.
 */
using System.ComponentModel.DataAnnotations;

namespace galvotro.Models
{
    public class assignmentdgree
    {
        [Key]
        public int selutionid { get; set; }
        public int studantid { get; set; }
        public int assignmentid { get; set; }
        public int courseid { get; set; }
            public decimal? dgree { get; set; }
        public int status { get; set; }
        public byte[]? Assignmentfile { get; set; }
        public  byte[]? answerfiel { get; set; }

    }
}
