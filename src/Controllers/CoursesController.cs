/*
 * Exposes HTTP endpoints under api/Courses for creating, reading and editing courses and for
 * moving them through numeric status values, saving everything through the shared IssueDbContext.
 * Creation copies form fields and uploaded files into a Course entity, and the CourseAcceptance
 * row whose Id is 1 can change its starting status. Reads map entities to CourseDto objects whose
 * images become base64 data URIs. The session and review endpoints write status 2 (start), 3
 * (end), 4 (approve) or 5 (reject) and add Notification rows for enrolled students or for the
 * course creator. Each action loads, changes and saves within its own request, and no state is
 * kept between calls apart from the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using galvotro.Data;
using galvotro.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace galvotro.Controllers
{
    /// <summary>
    /// The controller name fills the [controller] token, so every action below is reached at
    /// api/Courses plus its own template. [ApiController] also makes ASP.NET Core answer invalid
    /// models with 400 before an action body runs.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class CoursesController : Controller
    {
        /// <summary>
        /// The one database context used by every action for both queries and writes. Entities
        /// returned by FindAsync are tracked, which is why the update endpoints can assign
        /// properties and then just call SaveChangesAsync.
        /// </summary>
        private readonly IssueDbContext _context;

        /// <summary>
        /// Receives the context through constructor injection; the controller never disposes it.
        /// </summary>
        public CoursesController(IssueDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Multipart form, so the ThumbnailImage and InstructorPhoto files can arrive alongside the
        /// text fields.
        /// </summary>
        [HttpPost]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> Create([FromForm] CourseViewModel model)
        {
            // Returns the validation errors keyed by field name. With [ApiController] this branch
            // is normally reached only if automatic validation responses are turned off.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The creator must exist because its countofapprove value is the quota checked next.
            // An unknown createdby yields 400, not 404.
            var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == model.createdby);
            if (user == null)
                return BadRequest(new { message = "User not found" });

            // Counts every course the creator has, whatever its status, so ended or rejected
            // courses still use up quota. Example: countofapprove 3 with three existing courses
            // gives 3 >= 3, so the request is refused. A countofapprove of 0 refuses every
            // creation.
            var createdCoursesCount = await _context.Courses.CountAsync(c => c.createdby == model.createdby);
            if (createdCoursesCount >= user.countofapprove)
                return BadRequest(new { message = "User has reached the maximum allowed approved courses" });

            // Starts at status 1; the CourseAcceptance lookup below may overwrite it.
            var course = new Course
            {
                InstructorName = model.InstructorName,
                CourseTitle = model.CourseTitle,
                Enrollments = model.Enrollments,
                Price = model.Price,
                PriceIncludesTax = model.PriceIncludesTax,
                DateFrom = model.DateFrom,
                DateTo = model.DateTo,
                TimeFrom = model.TimeFrom,
                TimeTo = model.TimeTo,
                createdby = model.createdby,
                status = 1,
                Classroom = model.Classroom
            };

            // Each upload is buffered fully in memory and stored as a byte array on the entity; a
            // missing file leaves that column unset.
            if (model.ThumbnailImage != null)
            {
                using var ms = new MemoryStream();
                await model.ThumbnailImage.CopyToAsync(ms);
                course.ThumbnailImage = ms.ToArray();
            }

            if (model.InstructorPhoto != null)
            {
                using var ms = new MemoryStream();
                await model.InstructorPhoto.CopyToAsync(ms);
                course.InstructorPhoto = ms.ToArray();
            }

            // Row 1 of CourseAcceptance acts as a global switch. acceptancestatus 2 keeps status
            // 1, and acceptancestatus 1 sets status 4, the value ApproveSession writes. A missing
            // row or any other value leaves status 1.
            var Status = await _context.CourseAcceptance.FirstOrDefaultAsync(ca => ca.Id == 1);
            if (Status != null)
            {
                if (Status.acceptancestatus == 2)
                {
                    course.status = 1;
                }
                else if (Status.acceptancestatus == 1)
                {
                    course.status = 4;
                }
            }


            // A single SaveChangesAsync inserts the course together with its images. The response
            // carries only a message, not the new CourseId.
            _context.Courses.Add(course);
            await _context.SaveChangesAsync();
            return Ok(new { message = "Course created successfully" });

        }






        /// <summary>
        /// Uses the same mapping, file handling and acceptance switch as Create but skips the user
        /// lookup and quota check, so any createdby value is stored as given.
        /// </summary>
        [HttpPost("old")]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> CreateOld([FromForm] CourseViewModel model)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            var course = new Course
            {
                InstructorName = model.InstructorName,
                CourseTitle = model.CourseTitle,
                Enrollments = model.Enrollments,
                Price = model.Price,
                PriceIncludesTax = model.PriceIncludesTax,
                DateFrom = model.DateFrom,
                DateTo = model.DateTo,
                TimeFrom = model.TimeFrom,
                TimeTo = model.TimeTo,
                createdby = model.createdby,
                status = 1,
                Classroom = model.Classroom
            };

            if (model.ThumbnailImage != null)
            {
                using var ms = new MemoryStream();
                await model.ThumbnailImage.CopyToAsync(ms);
                course.ThumbnailImage = ms.ToArray();
            }

            if (model.InstructorPhoto != null)
            {
                using var ms = new MemoryStream();
                await model.InstructorPhoto.CopyToAsync(ms);
                course.InstructorPhoto = ms.ToArray();
            }

            var FoundStatus = await _context.CourseAcceptance.FirstOrDefaultAsync(ca => ca.Id == 1);
            if (FoundStatus != null)
            {
                if (FoundStatus.acceptancestatus == 2)
                {
                    course.status = 1;
                }
                else if (FoundStatus.acceptancestatus == 1)
                {
                    course.status = 4;
                }
            }
            _context.Courses.Add(course);
            await _context.SaveChangesAsync();
            return Ok(new { message = "Course created successfully" });
        }

        /// <summary>
        /// Loads every course row, including both image blobs, in one query and maps them in
        /// memory. Unlike the other read endpoints it returns the bare DTO list, not an ApiResponse
        /// wrapper, and it includes createdby.
        /// </summary>
        [HttpGet("GetAllCourses")]
        public async Task<IActionResult> GetAllCourses()
        {
            var courses = await _context.Courses.ToListAsync();

            // The data URI prefix always says image/jpeg, whatever format the stored bytes have. A
            // null image stays null rather than becoming an empty string.
            var courseDtos = courses.Select(c => new CourseDto
            {
                CourseId = c.CourseId,
                InstructorName = c.InstructorName,
                CourseTitle = c.CourseTitle,
                Enrollments = c.Enrollments,
                Price = c.Price,
                PriceIncludesTax = c.PriceIncludesTax,
                ThumbnailImageBase64 = c.ThumbnailImage != null ? "data:image/jpeg;base64," + Convert.ToBase64String(c.ThumbnailImage) : null,
                InstructorPhotoBase64 = c.InstructorPhoto != null ? "data:image/jpeg;base64," + Convert.ToBase64String(c.InstructorPhoto) : null,
                DateFrom = c.DateFrom,
                DateTo = c.DateTo,
                TimeFrom = c.TimeFrom,
                TimeTo = c.TimeTo,
                status = c.status,
                Classroom = c.Classroom,
                createdby = c.createdby
            });

            return Ok(courseDtos);
        }

        /// <summary>
        /// CourseId comes from the query string, and FindAsync looks it up by primary key, checking
        /// already tracked entities first. The DTO built here leaves createdby unset.
        /// </summary>
        [HttpGet("GetCoursesByid")]
        public async Task<IActionResult> GetById([FromQuery] int CourseId)
        {
            var course = await _context.Courses.FindAsync(CourseId);
            // Answers 404 with the same ApiResponse envelope used on success, with Status set to
            // false, so clients can read both outcomes the same way.
            if (course == null)
                return NotFound(new ApiResponse
                {
                    Status = false,
                    Message = $"Course with ID {CourseId} not found.",
                    Data = null
                });


            // Convert image bytes to Base64 string if exists
            var courseDto = new CourseDto
            {
                CourseId = course.CourseId,
                InstructorName = course.InstructorName,
                CourseTitle = course.CourseTitle,
                Enrollments = course.Enrollments,
                Price = course.Price,
                PriceIncludesTax = course.PriceIncludesTax,
                ThumbnailImageBase64 = course.ThumbnailImage != null
                    ? $"data:image/jpeg;base64,{Convert.ToBase64String(course.ThumbnailImage)}"
                    : null,
                InstructorPhotoBase64 = course.InstructorPhoto != null
                    ? $"data:image/jpeg;base64,{Convert.ToBase64String(course.InstructorPhoto)}"
                    : null,
                DateFrom = course.DateFrom,
                DateTo = course.DateTo,
                TimeFrom = course.TimeFrom,
                TimeTo = course.TimeTo,
                status = course.status,
                Classroom = course.Classroom,
            };

            return Ok(new ApiResponse
            {
                Status = true,
                Message = "Courses fetched successfully.",
                Data = courseDto
            });
        }


        /// <summary>
        /// Partial update: id binds from the query string, and each field is applied only when it
        /// is sent, so omitted fields keep their stored values. Strings must be non-empty and
        /// nullable values must have HasValue, which also means no field can be cleared through
        /// this endpoint. ModelState is not checked here.
        /// </summary>
        [HttpPut("updatecource")]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> Update(int id, [FromForm] UdateCourseViewModel model)
        {
            var course = await _context.Courses.FindAsync(id);
            if (course == null)
                return NotFound(new { message = "Course not found" });

            if (!string.IsNullOrEmpty(model.InstructorName))
                course.InstructorName = model.InstructorName;

            if (!string.IsNullOrEmpty(model.CourseTitle))
                course.CourseTitle = model.CourseTitle;

            if (model.Enrollments.HasValue)
                course.Enrollments = model.Enrollments.Value;

            if (model.Price.HasValue)
                course.Price = model.Price.Value;

            if (model.PriceIncludesTax.HasValue)
                course.PriceIncludesTax = model.PriceIncludesTax.Value;

            if (model.DateFrom.HasValue)
                course.DateFrom = model.DateFrom.Value;

            if (model.DateTo.HasValue)
                course.DateTo = model.DateTo.Value;

            if (model.TimeFrom.HasValue)
                course.TimeFrom = model.TimeFrom.Value;

            if (model.TimeTo.HasValue)
                course.TimeTo = model.TimeTo.Value;

            if (model.Classroom.HasValue)
                course.Classroom = model.Classroom.Value;

            // An image is replaced only when a new file is uploaded; this endpoint cannot remove
            // an existing image.
            if (model.ThumbnailImage != null)
            {
                using var ms = new MemoryStream();
                await model.ThumbnailImage.CopyToAsync(ms);
                course.ThumbnailImage = ms.ToArray();
            }

            if (model.InstructorPhoto != null)
            {
                using var ms = new MemoryStream();
                await model.InstructorPhoto.CopyToAsync(ms);
                course.InstructorPhoto = ms.ToArray();
            }
            // The course is tracked from FindAsync, so SaveChangesAsync writes only the properties
            // assigned above. If nothing changed it issues no update and still returns 200.
            await _context.SaveChangesAsync();
            return Ok(new { message = "Course updated successfully" });
        }


        /// <summary>
        /// Variant of GetByCreator that also returns courses with status 3.
        /// </summary>
        [HttpGet("GetCoursesByCreatorOLD")]
        public async Task<IActionResult> GetByCreatorOLD([FromQuery] List<int> createdby)
        {
            if (createdby == null || !createdby.Any())
            {
                return BadRequest(new ApiResponse
                {
                    Status = false,
                    Message = "At least one 'createdby' ID must be provided.",
                    Data = null
                });
            }

            // Check if the caller is an admin among those IDs
            var users = await _context.Users
                .Where(u => createdby.Contains(u.Id))
                .ToListAsync();

            // ToListAsync does not return null, so only the empty case triggers here. IDs that
            // match no user yield 404 even when courses reference them.
            if (users == null || !users.Any())
            {
                return NotFound(new ApiResponse
                {
                    Status = false,
                    Message = "No users found for the provided IDs.",
                    Data = null
                });
            }

            // Admin detection runs in memory over the users just loaded. The caller counts as
            // admin only if one of the requested IDs belongs to a user with role "1" whose Email
            // equals the caller's "Email" claim. Example: createdby=5&createdby=7, where user 7
            // has role "1" and the claim matches user 7's email, returns all courses, not just
            // those of 5 and 7.
            var isAdmin = users.Any(u => u.UserRole == "1" && u.Email == User.FindFirstValue("Email"));

            List<Course> courses;

            if (isAdmin)
            {
                // Admin → fetch all courses
                courses = await _context.Courses.ToListAsync();
            }
            else
            {
                // Not admin → fetch by createdby
                courses = await _context.Courses
                    .Where(c => createdby.Contains(c.createdby))
                    .ToListAsync();
            }

            // An empty result is reported as 404 rather than as a successful empty list.
            if (courses == null || !courses.Any())
            {
                return NotFound(new ApiResponse
                {
                    Status = false,
                    Message = "No courses found.",
                    Data = null
                });
            }

            // Uses the same DTO mapping as GetById, so createdby is left out of the output.
            var courseDtos = courses.Select(c => new CourseDto
            {
                CourseId = c.CourseId,
                InstructorName = c.InstructorName,
                CourseTitle = c.CourseTitle,
                Enrollments = c.Enrollments,
                Price = c.Price,
                PriceIncludesTax = c.PriceIncludesTax,
                ThumbnailImageBase64 = c.ThumbnailImage != null
                    ? $"data:image/jpeg;base64,{Convert.ToBase64String(c.ThumbnailImage)}"
                    : null,
                InstructorPhotoBase64 = c.InstructorPhoto != null
                    ? $"data:image/jpeg;base64,{Convert.ToBase64String(c.InstructorPhoto)}"
                    : null,
                DateFrom = c.DateFrom,
                DateTo = c.DateTo,
                TimeFrom = c.TimeFrom,
                TimeTo = c.TimeTo,
                status = c.status,
                Classroom = c.Classroom,
            }).ToList();

            return Ok(new ApiResponse
            {
                Status = true,
                Message = "Courses fetched successfully.",
                Data = courseDtos
            });
        }





        /// <summary>
        /// Follows the same flow as GetByCreatorOLD; the only difference is that both queries drop
        /// courses with status 3, the value EndSession writes.
        /// </summary>
        [HttpGet("GetCoursesByCreator")]
        public async Task<IActionResult> GetByCreator([FromQuery] List<int> createdby)
        {



            if (createdby == null || !createdby.Any())
            {
                return BadRequest(new ApiResponse
                {
                    Status = false,
                    Message = "At least one 'createdby' ID must be provided.",
                    Data = null
                });
            }

            // Check if the caller is an admin among those IDs
            var users = await _context.Users
                .Where(u => createdby.Contains(u.Id))
                .ToListAsync();

            if (users == null || !users.Any())
            {
                return NotFound(new ApiResponse
                {
                    Status = false,
                    Message = "No users found for the provided IDs.",
                    Data = null
                });
            }

            var isAdmin = users.Any(u => u.UserRole == "1" && u.Email == User.FindFirstValue("Email"));

            List<Course> courses;

            if (isAdmin)
            {
                // Admin → fetch all non-deleted courses
                courses = await _context.Courses
                    .Where(c => c.status != 3)
                    .ToListAsync();
            }

            else
            {
                // Not admin → fetch non-deleted courses by createdby
                courses = await _context.Courses
                    .Where(c => createdby.Contains(c.createdby) && c.status != 3)
                    .ToListAsync();
            }


            if (courses == null || !courses.Any())
            {
                return NotFound(new ApiResponse
                {
                    Status = false,
                    Message = "No courses found.",
                    Data = null
                });
            }

            var courseDtos = courses.Select(c => new CourseDto
            {
                CourseId = c.CourseId,
                InstructorName = c.InstructorName,
                CourseTitle = c.CourseTitle,
                Enrollments = c.Enrollments,
                Price = c.Price,
                PriceIncludesTax = c.PriceIncludesTax,
                ThumbnailImageBase64 = c.ThumbnailImage != null
                    ? $"data:image/jpeg;base64,{Convert.ToBase64String(c.ThumbnailImage)}"
                    : null,
                InstructorPhotoBase64 = c.InstructorPhoto != null
                    ? $"data:image/jpeg;base64,{Convert.ToBase64String(c.InstructorPhoto)}"
                    : null,
                DateFrom = c.DateFrom,
                DateTo = c.DateTo,
                TimeFrom = c.TimeFrom,
                TimeTo = c.TimeTo,
                status = c.status,
                Classroom = c.Classroom,
            }).ToList();

            return Ok(new ApiResponse
            {
                Status = true,
                Message = "Courses fetched successfully.",
                Data = courseDtos
            });
        }


        /// <summary>
        /// CourseId and durationInMinutes bind from the query string. durationInMinutes appears
        /// only in the notification text and is not stored on the course.
        /// </summary>
        [HttpPut("startSession")]
        public async Task<IActionResult> startSession(int CourseId, int durationInMinutes)
        {
            var course = await _context.Courses.FindAsync(CourseId);

            if (course == null)

                return NotFound();

            course.status = 2;
            // Marks status as changed explicitly; because the course is already tracked, the
            // assignment above would be detected anyway.
            _context.Entry(course).Property(c => c.status).IsModified = true;

            // The status change is committed before notifications are built. If the second save
            // fails, the course stays at status 2 with no notifications and the client receives an
            // error.
            await _context.SaveChangesAsync();




            // Produces one notification per enrollment row, so a student enrolled twice gets two.
            // A course with no enrollments still returns 204 after the status change.
            var userIds = await _context.Enroll
            .Where(e => e.courseid == course.CourseId)
            .Select(e => e.studentid)
            .ToListAsync();


            foreach (var userId in userIds)
            {
                // CreatedAt uses local server time, not UTC, and UserName holds the enrolled
                // student's ID.
                var notification = new Notification
                {
                    Message = $"{course.CourseTitle} class has started. Duration: {durationInMinutes} minutes ⏱",
                    CreatedAt = DateTime.Now,
                    UserName = userId,
                    IsRead = false
                };
                _context.Notifications.Add(notification);
            }

            await _context.SaveChangesAsync();





            return NoContent();
        }



        /// <summary>
        /// Same as startSession, except that the message carries no duration.
        /// </summary>
        [HttpPut("startSessionold")]
        public async Task<IActionResult> startSessionold(int CourseId)
        {
            var course = await _context.Courses.FindAsync(CourseId);

            if (course == null)

                return NotFound();

            course.status = 2;
            _context.Entry(course).Property(c => c.status).IsModified = true;

            await _context.SaveChangesAsync();




            var userIds = await _context.Enroll
            .Where(e => e.courseid == course.CourseId)
            .Select(e => e.studentid)
            .ToListAsync();


            foreach (var userId in userIds)
            {
                var notification = new Notification
                {
                    Message = course.CourseTitle + " class is start",
                    CreatedAt = DateTime.Now,
                    UserName = userId,
                    IsRead = false
                };
                _context.Notifications.Add(notification);
            }

            await _context.SaveChangesAsync();





            return NoContent();
        }


        /// <summary>
        /// Sets status 3, which GetByCreator then hides, and notifies enrolled students in the same
        /// way as startSession, with the same two-save order.
        /// </summary>
        [HttpPut("EndSession")]
        public async Task<IActionResult> EndSession(int CourseId)
        {
            var course = await _context.Courses.FindAsync(CourseId);

            if (course == null)

                return NotFound();

            course.status = 3;
            _context.Entry(course).Property(c => c.status).IsModified = true;

            await _context.SaveChangesAsync();



            var userIds = await _context.Enroll
     .Where(e => e.courseid == course.CourseId)
     .Select(e => e.studentid)
     .ToListAsync();


            foreach (var userId in userIds)
            {

                var notification = new Notification
                {
                    Message = course.CourseTitle + " class is over",
                    CreatedAt = DateTime.Now,
                    UserName = userId,
                    IsRead = false
                };
                _context.Notifications.Add(notification);
            }

            await _context.SaveChangesAsync();







            return NoContent();
        }



        /// <summary>
        /// Unlike the session endpoints, the status change and the creator's notification go
        /// through a single SaveChangesAsync, so they are saved together or not at all. IsRead is
        /// not set here, so it keeps the entity's default.
        /// </summary>
        [HttpPut("ApproveSession")]
        public async Task<IActionResult> ApproveSession(int CourseId)
        {
            var course = await _context.Courses.FindAsync(CourseId);
            if (course == null)
                return NotFound();

            course.status = 4;
            _context.Entry(course).Property(c => c.status).IsModified = true;

            var notification = new Notification

            {
                UserName = course.createdby,
                Message = "Your application approved",
                CreatedAt = DateTime.Now
            };

            _context.Notifications.Add(notification);

            await _context.SaveChangesAsync();

            return NoContent();
        }





        /// <summary>
        /// Mirrors ApproveSession but writes status 5. Neither endpoint checks the current status,
        /// so a course can be rejected after approval or after its session has ended, and approved
        /// after rejection.
        /// </summary>
        [HttpPut("RejectSession")]
        public async Task<IActionResult> RejectSession(int CourseId)
        {
            var course = await _context.Courses.FindAsync(CourseId);
            if (course == null)
                return NotFound();

            course.status = 5;
            _context.Entry(course).Property(c => c.status).IsModified = true;

            var notification = new Notification

            {
                UserName = course.createdby,
                Message = "Your application Rejected",
                CreatedAt = DateTime.Now
            };

            _context.Notifications.Add(notification);

            await _context.SaveChangesAsync();

            return NoContent();
        }








    }
}
