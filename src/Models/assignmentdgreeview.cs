/*
 * Holds the same joined fields as assignmentdgreeViewDto, but with the files as raw bytes and with
 * selutionid marked as the key.
 */
using System.ComponentModel.DataAnnotations;

namespace galvotro.Models
{
    public class assignmentdgreeview
    {
        [Key]
        public int selutionid { get; set; }
        public int courseid { get; set; }
        public string CourseTitle { get; set; }
        public byte[]? Assignmentfile { get; set; }
        public byte[]? answerfiel { get; set; }
        public int status { get; set; }

        public decimal? dgree { get; set; }
        public string fullname { get; set; }
        public string Assignmenttitle { get; set; }
        public int? studantid { get; set; }
    }
}
