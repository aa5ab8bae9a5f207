/*
 * Defines an enrollment row that links a student id to a course id, and AddEnroll, which has the
 * same links but no id.
 */
using System.ComponentModel.DataAnnotations;

namespace galvotro.Models
{
    public class Enroll
    {
        public int id { get; set; }
        public int? studentid { get; set; }
        public int? courseid { get; set; }

        public string status { get; set; }
        
    }

    public class AddEnroll
    {

        public int? studentid { get; set; }
        public int? courseid { get; set; }

        /// <summary>
        /// status is an int? here but a string in Enroll.
        /// </summary>
        public int? status { get; set; }
    }
}
