/*
 * Flattens an enrollment, its course title, the schedule start, and a user's name and role into
 * one read model.
 */
namespace galvotro.Models
{
    public class Enrollview
    {
        public int id { get; set; }

        public string status { get; set; }
        public int? studentid { get; set; }

        public string CourseTitle { get; set; }

        /// <summary>
        /// datefrom and timefrom are not nullable, so a missing value reads as the default of its
        /// type.
        /// </summary>
        public DateTime datefrom {  get; set; }

        public TimeSpan timefrom { get; set; }


        public string fullname { get; set; }

        public string UserRole { get; set; }

        public int? createdby { get; set; }

        public int? CourseId { get; set; }
    }
}
