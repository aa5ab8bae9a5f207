/*
 * Defines three shapes of an assignment: the stored record, which holds the file as bytes and has
 * its own id; an upload model that takes the file as an IFormFile; and a transfer model that
 * carries the file as a Base64 string.
 */
using Microsoft.AspNetCore.Http;

namespace galvotro.Models
{
    public class Assignment
    {
        public int AssignmentId { get; set; }
        public int CourseId { get; set; }
        public string AssignmentTitle { get; set; }
        public string? AssignmentDescription { get; set; }
        public byte[]? AssignmentFile { get; set; }
        public DateTime? CreateIn { get; set; }
        public string CreatedBy { get; set; }
    }

    public class AssignmentViewModel
    {
        public int CourseId { get; set; }
        public string AssignmentTitle { get; set; }
        public string? AssignmentDescription { get; set; }

        public IFormFile AssignmentFile { get; set; }
        public DateTime? CreateIn { get; set; }
        public string CreatedBy { get; set; }
    }

    public class AssignmentDto {
        public int CourseId { get; set; }
        public string AssignmentTitle { get; set; }
        public string? AssignmentDescription { get; set; }

        /// <summary>
        /// Base64 turns every 3 file bytes into 4 characters, so a 300-byte file becomes a
        /// 400-character string.
        /// </summary>
        public string AssignmentFileImageBase64 { get; set; }
        public DateTime? CreateIn { get; set; }
        public string CreatedBy { get; set; }
    }
}
