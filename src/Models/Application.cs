/*
 * Holds one study application as a flat set of properties: personal details, prior education, the
 * desired program, any earlier enrollment, two references and a signed declaration.
 */
using System.ComponentModel.DataAnnotations;

namespace galvotro.Models
{
    public class Application
    {
        public int Id { get; set; }

        public string FullName { get; set; }
        public string Gender { get; set; }
        public string Nationality { get; set; }
        public string IDNumber { get; set; }
        /// <summary>
        /// Every date here is a nullable DateTime, so a date the request leaves out stays null
        /// instead of taking DateTime's default value.
        /// </summary>
        public DateTime? DOB { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string Job { get; set; }

        public string Degree { get; set; }
        public string College { get; set; }
        public string University { get; set; }
        public string Major { get; set; }
        public DateTime? GraduationDate { get; set; }
        public string Grade { get; set; }
        /// <summary>
        /// GPA is a nullable double, so a missing grade average stays null instead of becoming
        /// zero.
        /// </summary>
        public double? GPA { get; set; }
        public string DesiredCollege { get; set; }
        public string DesiredDepartment { get; set; }
        public string DesiredMajor { get; set; }
        public string DesiredDegree { get; set; }
        public string DesiredDegreeDetails { get; set; }
        public string StudySystem { get; set; }
        public string Dedication { get; set; }
        public string Funding { get; set; }
        public string ResearchTitle { get; set; }

        public string PreviousEnrollment { get; set; }
        public string PreviousDetails { get; set; }
        public DateTime? PreviousDate { get; set; }
        public string PreviousMajor { get; set; }
        public string PreviousDegree { get; set; }

        /// <summary>
        /// The Ref1 and Ref2 fields form two parallel groups with the same five contact details,
        /// one group for each reference.
        /// </summary>
        public string Ref1Name { get; set; }
        public string Ref1Job { get; set; }
        public string Ref1Degree { get; set; }
        public string Ref1Phone { get; set; }
        public string Ref1Address { get; set; }
        public string Ref2Name { get; set; }
        public string Ref2Job { get; set; }
        public string Ref2Degree { get; set; }
        public string Ref2Phone { get; set; }
        public string Ref2Address { get; set; }
        /// <summary>
        /// Declaration is a plain bool, so a request that leaves it out binds as false.
        /// </summary>
        public bool Declaration { get; set; }
        public string ApplicantName { get; set; }
        public DateTime? Date { get; set; }
        public string Signature { get; set; }
    }
}
