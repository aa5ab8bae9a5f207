/*
 * Mirrors assignmentdgree for transfer, with both files as Base64 strings; only the assignment
 * file string is marked nullable.
 */
using System.ComponentModel.DataAnnotations;

namespace galvotro.Models
{
    public class assignmentdgreeDto
    {
        public int selutionid { get; set; }
        public int studantid { get; set; }
        public int assignmentid { get; set; }
        public int courseid { get; set; }
        public decimal? dgree { get; set; }
        public int status { get; set; }
        public string? AssignmentfileImageBase64 { get; set; }
        public string answerfielImageBase64 { get; set; }
    }
}
