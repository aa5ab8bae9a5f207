/*
 * Creates course assignments from multipart form posts and lists a course's assignments. Create
 * first saves the assignment so it has its AssignmentId. It then queries the course's enrollments
 * and adds, for each enrolled student, a notification and an assignmentdgree row that carries that
 * id and the uploaded file bytes, committing them all in a second save. GetAssignmentsByCourseId
 * returns stored assignments with the file bytes turned into base64 data-URI strings.
 */
using galvotro.Data;
using galvotro.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace galvotro.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class AssignmentController : Controller
    {
        /// <summary>
        /// Database context injected per request; both actions read and write through it.
        /// </summary>
        private readonly IssueDbContext _context;

        public AssignmentController(IssueDbContext context)
        {
            _context = context;
        }

        [HttpPost]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> Create([FromForm] AssignmentViewModel model)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // CreateIn takes the server's local clock time, not UTC.
            var Assignment = new Assignment
            {
                AssignmentTitle = model.AssignmentTitle,
                AssignmentDescription = model.AssignmentDescription,
                CourseId = model.CourseId,
                CreateIn = DateTime.Now,
                CreatedBy = model.CreatedBy
            };

            // The file is optional; without one, AssignmentFile stays null on the assignment and
            // on every per-student row.
            if (model.AssignmentFile != null)
            {
                using (var ms = new MemoryStream())
                {
                    // The whole upload is buffered in memory before it becomes the byte array
                    // stored in the row.
                    await model.AssignmentFile.CopyToAsync(ms);
                    Assignment.AssignmentFile = ms.ToArray();
                }
            }

            _context.Assignment.Add(Assignment);
            // This first save must come before the loop, because Assignment.AssignmentId is read
            // from the saved entity when building each per-student row.
            await _context.SaveChangesAsync();

            // An empty enrollment list skips the loop, so the second save writes nothing.
            var IDs = await _context.Enroll.Where(e => e.courseid == model.CourseId)
                                     .Select(e => e.studentid).ToListAsync();

            foreach (var id in IDs)
            {
                var notification = new Notification
                {
                    Message = "New assignment created: " + model.AssignmentTitle,
                    CreatedAt = DateTime.Now,
                    UserName = id,
                    IsRead = false
                };
                _context.Notifications.Add(notification);
                // One row per enrolled student, with no grade set; a null student id is stored as
                // 0. For students 4 and 9, two notifications and two rows sharing this
                // AssignmentId are added.
                _context.assignmentdgree.Add(new assignmentdgree
                {
                    studantid = id ?? 0,
                    assignmentid = Assignment.AssignmentId,
                    courseid = model.CourseId,
                    Assignmentfile = Assignment.AssignmentFile
                });
            }

            // Notifications and rows commit together here; if this save fails, the assignment from
            // the first save remains.
            await _context.SaveChangesAsync();          

            return Ok(new { message = "Course created successfully" });
        }


        [HttpGet("GetAssignmentsByCourseId")]
        public async Task<IActionResult> GetAssignmentsByCourseId([FromQuery] int CourseId)
        {
            var assignments = await _context.Assignment
                .Where(a => a.CourseId == CourseId)
                .ToListAsync();

            // A course with no assignments gets 404 with Status false rather than an empty success
            // list.
            if (assignments == null || !assignments.Any())
            {
                return NotFound(new ApiResponse
                {
                    Status = false,
                    Message = $"No assignments found for Course ID {CourseId}.",
                    Data = null
                });
            }

            var result = assignments.Select(c => new AssignmentDto
            {
                CourseId = c.CourseId,
                AssignmentTitle = c.AssignmentTitle,
                AssignmentDescription = c.AssignmentDescription,
                AssignmentFileImageBase64 = c.AssignmentFile != null
                                     ? "data:image/jpeg;base64," + Convert.ToBase64String(c.AssignmentFile)
                                     : null,
                CreateIn = c.CreateIn,
                CreatedBy = c.CreatedBy
            }).ToList();

            return Ok(new ApiResponse
            {
                Status = true,
                Message = "Assignments fetched successfully.",
                Data = result
            });
        }
    }
}
