/*
 * Accepts a course update in which every field is nullable, images included, so a request can send
 * only the fields it sets and leave the rest null.
 */
using Microsoft.AspNetCore.Http;

namespace galvotro.Models
{
    public class UdateCourseViewModel
    {
        public string? InstructorName { get; set; }
        public string? CourseTitle { get; set; }
        public int? Enrollments { get; set; }
        public decimal? Price { get; set; }
        public bool? PriceIncludesTax { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public TimeSpan? TimeFrom { get; set; }
        public TimeSpan? TimeTo { get; set; }
        public IFormFile? ThumbnailImage { get; set; }
        public IFormFile? InstructorPhoto { get; set; }
        public int? status { get; set; }

        public int? Classroom { get; set; }

    }
}
