/*
 * Defines the user record and three smaller types around it: a course acceptance status, an email
 * and password pair named sinup, and an update model whose fields are all nullable so a request
 * can send only what changes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace galvotro.Models
{
    public class CourseAcceptance
    {
        [Key]
        public int Id { get; set; } // Primary key with Identity behavior

        public int acceptancestatus { get; set; }
    }


    public class Users
    {
        [Key]
        public int Id { get; set; } // Primary key with Identity behavior

        public string Email { get; set; }

        /// <summary>
        /// JsonIgnore with WhenWriting drops PasswordHash from serialized output but still reads it
        /// from incoming JSON.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWriting)]
        public string PasswordHash { get; set; }

        public string UserRole { get; set; }

        public string phone { get; set; }

        public string fullname { get; set; }

        public string cratedby { get; set; }

        public int? Classroom { get; set; }
        public int? countofapprove { get; set; }

        public byte[]? img { get; set; }

        public int? rating { get; set; }

        public string workplace { get; set; }
        public string skills { get; set; }
        /// <summary>
        /// CreatedAt defaults to local time when the object is built, unlike CompanyLogo, which
        /// uses UTC.
        /// </summary>
        public DateTime? CreatedAt { get; set; } = DateTime.Now;
    }


    public class sinup
    {
        public string Email { get; set; }
        public string PasswordHash { get; set; }
    }

    public class UpdateUserDto
    {
        public string? Email { get; set; }
        public string? PasswordHash { get; set; }
        public string? phone { get; set; }
        public string? fullname { get; set; }

        public int? Classroom { get; set; }

        public string? userRole { get; set; }

        public int? countofapprove { get; set; }

        /// <summary>
        /// File is an optional upload, bound from form data alongside the text fields.
        /// </summary>
        public IFormFile? File { get; set; }

        public string? workplace { get; set; }
        public string? skills { get; set; }

    }
}
