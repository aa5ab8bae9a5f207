/*
 * Handles course enrollment requests. A student submits an enrollment that is stored with status
 * "1", enrollments are listed through the Enrollview set, and the Approve and Reject endpoints
 * move an enrollment to "2" or "3". Each write path saves the enrollment change first and then
 * adds a Notification in a second SaveChangesAsync, so the enrollment change is kept even when the
 * follow-up course lookup finds nothing. The read endpoints wrap their results in ApiResponse and
 * answer 404 with Status false when no rows match.
 */
using Microsoft.AspNetCore.Mvc;
using galvotro.Data;
using galvotro.Models;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;

namespace galvotro.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class EnrollController : Controller
    {
        /// <summary>
        /// The request-scoped EF context injected by the constructor; every action reads and writes
        /// through it.
        /// </summary>
        private readonly IssueDbContext _context;

        public EnrollController(IssueDbContext context)
        {
            _context = context;
        }

        // POST Create Enroll
        [HttpPost]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> Create([FromForm] AddEnroll model)
        {
            // Binding or validation errors on AddEnroll return 400 with the ModelState dictionary
            // before anything is written.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // New enrollments always start at status "1"; ApproveEnrollment later sets "2" and
            // RejectEnrollment sets "3".
            var enroll = new Enroll
            {
                studentid = model.studentid,
                courseid = model.courseid,
                status = "1"
            };

            _context.Enroll.Add(enroll);
            // This save commits the enrollment by itself, so if no course is found below, the
            // enrollment is still stored and the response is still 200.
            await _context.SaveChangesAsync();



            // The course is looked up only to learn who created it; when no course matches
            // model.courseid, the notification step is skipped.
            var createdCourse = await _context.Courses
        .FirstOrDefaultAsync(c => c.CourseId == model.courseid);

            if (createdCourse != null)
            {
                // The notification is addressed by the course's createdby value and stamped with
                // local server time from DateTime.Now.
                var notification = new Notification
                {
                    UserName = createdCourse.createdby, // Course creator
                    Message = "A new student has enrolled in your course",
                    CreatedAt = DateTime.Now
                };



                _context.Notifications.Add(notification);
                await _context.SaveChangesAsync();
            }
        





            return Ok(new Response<string>("Enroll created successfully"));
        }



        //GetEnrollByStudentId


        [HttpGet("GetEnrollByStudentId")]
        public async Task<IActionResult> GetEnrollByStudentId([FromQuery] int studentid)
        {
            // Fetch raw data from DB
            var rawEnroll = await _context.Enrollview
                .Where(a => a.studentid == studentid)
                .ToListAsync();

            // Check if any data was found
            if (rawEnroll == null || !rawEnroll.Any())
            {
                // When there are no rows, the 404 is wrapped in ApiResponse and the message echoes
                // the requested student id.
                var notFoundResponse = new ApiResponse
                {
                    Status = false,
                    Message = $"No Enroll found for student ID {studentid}.",
                    Data = null
                };

                return NotFound(notFoundResponse);
            }

            // Trim status using LINQ to Objects
            var enrollList = rawEnroll.Select(c => new Enrollview
            {
                id = c.id,
                status = c.status?.Trim(), // Safe null check
                studentid = c.studentid,
                CourseTitle = c.CourseTitle,
                datefrom = c.datefrom,
                timefrom = c.timefrom,
                fullname = c.fullname,
                CourseId = c.CourseId
            }).ToList();

            // Return wrapped response
            var response = new ApiResponse
            {
                Status = true,
                Message = "Enroll fetched successfully.",
                Data = enrollList
            };

            // Data holds new Enrollview copies rather than the queried rows, with surrounding
            // whitespace trimmed from status and a null status kept as null; properties that are
            // not copied stay at their defaults.
            return Ok(response);
        }




        [HttpGet("GetEnrollByStudentIdList")]
        public async Task<IActionResult> GetEnrollByStudentIdList([FromQuery] int createdby, [FromQuery] string userRole)
        {

            // The full view is returned only when the userRole query value is "1" and the database
            // also holds a role-"1" user whose Email equals the caller's "Email" claim. Any other
            // caller gets only the rows whose createdby equals the createdby query value; for
            // example, userRole=1 with no matching user falls back to that filter.
            List<Enrollview> enrollList;
            // Fetch raw data from DB


            if (userRole == "1" && await _context.Users.AnyAsync(u => u.UserRole == "1" && u.Email == User.FindFirstValue("Email"))) // Teacher
            {
                enrollList = await _context.Enrollview.ToListAsync(); // Fetch all data for teacher
            }
            else
            {
                enrollList = await _context.Enrollview
                    .Where(a => a.createdby == createdby)
                    .ToListAsync();
            }

            // An empty result from either branch gives 404 with a generic message.
            if (enrollList == null || !enrollList.Any())
            {
                var notFoundResponse = new ApiResponse
                {
                    Status = false,
                    Message = "No enrollment data found.",
                    Data = null
                };

                return NotFound(notFoundResponse);
            }

            // Map using LINQ to Objects
            var enrollmentList = enrollList.Select(c => new Enrollview
            {
                id = c.id,
                status = c.status,
                studentid = c.studentid,
                CourseTitle = c.CourseTitle,
                datefrom = c.datefrom,
                timefrom = c.timefrom,
                fullname = c.fullname,
                UserRole = c.UserRole,
                createdby = c.createdby
            }).ToList();

            // Return wrapped response
            var response = new ApiResponse
            {
                Status = true,
                Message = "Enrollment data fetched successfully.",
                Data = enrollmentList
            };

            // Data carries new Enrollview copies that include the UserRole and createdby fields.
            return Ok(response);

        }


        //Update Status 
        [HttpPut("ApproveEnrollment")]
        public async Task<IActionResult> ApproveEnrollment(int id)

        {
            // FindAsync looks up by primary key; an unknown id returns a bare 404 with no
            // ApiResponse body.
            var enroll = await _context.Enroll.FindAsync(id);

            if (enroll == null)
            {
                return NotFound();
            }
            enroll.status = "2";


            // Flags the status column as modified so that SaveChangesAsync writes it for this
            // entity.
            _context.Entry(enroll).Property(c => c.status).IsModified = true;
            // The status is committed before the course lookup, so the approval stands even if no
            // course title is found.
            await _context.SaveChangesAsync();
           

            // Get course title from the related course
            var courseTitle = await _context.Courses
                .Where(e => e.CourseId == enroll.courseid)
                .Select(e => e.CourseTitle)
                .FirstOrDefaultAsync();

            // create student notification after status update
            var notification = new Notification
            {

                UserName = enroll.studentid,
                Message = $"Your request to attend the {courseTitle} class has been approved.",
                CreatedAt = DateTime.Now,
                IsRead = false
            };

            // If no course matches, courseTitle is null and the interpolated message shows an
            // empty title; the student id is stored as the notification's UserName.
            _context.Notifications.Add(notification);
            await _context.SaveChangesAsync();

           
            // Returns 204 with no body, so the caller receives no copy of the updated enrollment.
            return NoContent();

        }



        //Update Status 
        [HttpPut("RejectEnrollment")]
        public async Task<IActionResult> RejectEnrollment(int id)

        {
            var enroll = await _context.Enroll.FindAsync(id);

            if (enroll == null)
            {
                return NotFound();
            }
            // Follows ApproveEnrollment step for step and differs only in status "3" and the word
            // "rejected" in the notification.
            enroll.status = "3";


            _context.Entry(enroll).Property(c => c.status).IsModified = true;
            await _context.SaveChangesAsync();

            var courseTitle = await _context.Courses
                .Where(e => e.CourseId == enroll.courseid)
                .Select(e => e.CourseTitle)
                .FirstOrDefaultAsync();

            var notification = new Notification
            {

                UserName = enroll.studentid,
                Message = $"Your request to attend the {courseTitle} class has been rejected.",
                CreatedAt = DateTime.Now,
                IsRead = false
            };

            _context.Notifications.Add(notification);
            await _context.SaveChangesAsync();

            return NoContent();

        }


    }
}
