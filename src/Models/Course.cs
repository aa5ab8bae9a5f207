/*
 * Describes a course with its instructor, price, schedule and images, with the images stored as
 * raw bytes.
 */
namespace galvotro.Models
{
    public class Course
    {
        public int CourseId { get; set; }
        public string InstructorName { get; set; }
        public string CourseTitle { get; set; }
        public int Enrollments { get; set; }
        public decimal Price { get; set; }
        public bool PriceIncludesTax { get; set; }
        /// <summary>
        /// ThumbnailImage may be null, while InstructorPhoto is not marked nullable.
        /// </summary>
        public byte[]? ThumbnailImage { get; set; }
        public byte[] InstructorPhoto { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        /// <summary>
        /// TimeFrom and TimeTo are times of day held as TimeSpan values, kept apart from the
        /// DateFrom to DateTo date range.
        /// </summary>
        public TimeSpan TimeFrom { get; set; }
        public TimeSpan TimeTo { get; set; }

        public int createdby { get; set; }

        public int? status { get; set; }

        public int? Classroom { get; set; }
    }
}
