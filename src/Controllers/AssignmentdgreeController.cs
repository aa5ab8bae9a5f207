/*
 * Reads and updates the per-student assignmentdgree rows that hold each student's grade and answer
 * file. Listings come from the raw table filtered by course, or from assignmentdgreeview, whose
 * rows also carry course title, student full name and assignment title, filtered by course or by
 * student. UpdateGrade and UpdateAnswerFile both find a row by selutionid, save the change, look
 * up the row's course, then add a notification in a second save: to the student for a grade, to
 * the course's creator for an answer. Stored byte columns are returned as base64 data-URI strings.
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
    public class assignmentdgreeController : ControllerBase
    {
        private readonly IssueDbContext _context;

        public assignmentdgreeController(IssueDbContext context)
        {
            _context = context;
        }

        [HttpGet("GetAssignmentdgreeByCourseId")]
        public async Task<IActionResult> GetAssignmentdgreeByCourseId([FromQuery] int CourseId)
        {
            // Only rows whose courseid matches the query value are loaded; an empty result gives
            // 404 below.
            var assignments = await _context.assignmentdgree
                .Where(a => a.courseid == CourseId)
                .ToListAsync();

            if (assignments == null || !assignments.Any())
            {
                return NotFound(new ApiResponse
                {
                    Status = false,
                    Message = $"No assignments found for Course ID {CourseId}.",
                    Data = null
                });
            }

            // Each byte column maps separately; a null column stays null. For example, the bytes
            // FF D8 FF become "data:image/jpeg;base64,/9j/", four base64 characters for every
            // three bytes.
            var result = assignments.Select(c => new assignmentdgreeDto
            {
                courseid = c.courseid,
                selutionid = c.selutionid,
                studantid = c.studantid,
                assignmentid = c.assignmentid,
                dgree = c.dgree,
                status = c.status,
                AssignmentfileImageBase64 = c.Assignmentfile != null
                                     ? "data:image/jpeg;base64," + Convert.ToBase64String(c.Assignmentfile)
                                     : null,
                answerfielImageBase64 = c.answerfiel != null
                                     ? "data:image/jpeg;base64," + Convert.ToBase64String(c.answerfiel)
                                     : null

            }).ToList();

            return Ok(new ApiResponse
            {
                Status = true,
                Message = "Assignments fetched successfully.",
                Data = result
            });
        }

        [HttpGet("GetAssignmentdgreeByCourseIdName")]
        public async Task<IActionResult> GetAssignmentdgreeByCourseIdName([FromQuery] int CourseId)
        {
            // Same course filter, but over assignmentdgreeview, so each result also carries the
            // course title, student name and assignment title.
            var assignments = await _context.assignmentdgreeview
                .Where(a => a.courseid == CourseId)
                .ToListAsync();

            if (assignments == null || !assignments.Any())
            {
                return NotFound(new ApiResponse
                {
                    Status = false,
                    Message = $"No assignments found for Course ID {CourseId}.",
                    Data = null
                });
            }

            // Unlike the raw listing, this mapping sets names and titles but leaves studantid and
            // assignmentid unset in the DTO.
            var result = assignments.Select(c => new assignmentdgreeViewDto
            {
                courseid = c.courseid,
                CourseTitle = c.CourseTitle,
                fullname = c.fullname,
                Assignmenttitle = c.Assignmenttitle,
                dgree = c.dgree,
                status = c.status,
                selutionid = c.selutionid,
                AssignmentfileImageBase64 = c.Assignmentfile != null
                                     ? "data:image/jpeg;base64," + Convert.ToBase64String(c.Assignmentfile)
                                     : null,
                answerfielImageBase64 = c.answerfiel != null
                                     ? "data:image/jpeg;base64," + Convert.ToBase64String(c.answerfiel)
                                     : null
            }).ToList();

            return Ok(new ApiResponse
            {
                Status = true,
                Message = "Assignments fetched successfully.",
                Data = result
            });
        }

        [HttpPut("UpdateGrade")]
        public async Task<IActionResult> UpdateGrade([FromBody] AssignmentGradeUpdateDto model)
        {
            // FindAsync looks up by primary key, so selutionid is passed as that key; it checks
            // tracked entities before querying.
            var assignment = await _context.assignmentdgree.FindAsync(model.selutionid);

            if (assignment == null)
                return NotFound("Assignment not found");

            // Only the grade is changed; status and the file columns keep their stored values.
            assignment.dgree = model.dgree;

            // The grade is committed before the course lookup, so a failure in the notification
            // steps leaves the new grade saved.
            await _context.SaveChangesAsync();

            var courseTitle = await _context.Courses.Where(e => e.CourseId == assignment.courseid)
                          .Select(e => e.CourseTitle)
                          .FirstOrDefaultAsync();

            var notification = new Notification
            {
                UserName = assignment.studantid,
                Message = $"I've got {assignment.dgree} in {courseTitle}",
                CreatedAt = DateTime.Now,
                IsRead = false
            };
            _context.Notifications.Add(notification);
            await _context.SaveChangesAsync();

            return Ok(new { message = "Grade updated successfully" });
        }

        [HttpGet("GetAssignmentdgreeBystudantid")]
        public async Task<IActionResult> GetAssignmentdgreeBystudantid([FromQuery] int studantid)
        {
            // Filters the enriched rows by student instead of by course; no rows gives 404.
            var assignments = await _context.assignmentdgreeview
                .Where(a => a.studantid == studantid)
                .ToListAsync();

            if (assignments == null || !assignments.Any())
            {
                return NotFound(new ApiResponse
                {
                    Status = false,
                    Message = $"No assignments found for studant ID {studantid}.",
                    Data = null
                });
            }

            var result = assignments.Select(c => new assignmentdgreeViewDto
            {
                studantid= c.studantid,
                courseid = c.courseid,
                CourseTitle = c.CourseTitle,
                fullname = c.fullname,
                Assignmenttitle = c.Assignmenttitle,
                dgree = c.dgree,
                status = c.status,
                selutionid = c.selutionid,
                AssignmentfileImageBase64 = c.Assignmentfile != null
                                     ? "data:image/jpeg;base64," + Convert.ToBase64String(c.Assignmentfile)
                                     : null,
                answerfielImageBase64 = c.answerfiel != null
                                     ? "data:image/jpeg;base64," + Convert.ToBase64String(c.answerfiel)
                                     : null
            }).ToList();

            return Ok(new ApiResponse
            {
                Status = true,
                Message = "Assignments fetched successfully.",
                Data = result
            });
        }

        [HttpPut("UpdateAnswerFile")]
        public async Task<IActionResult> UpdateAnswerFile([FromForm] AssignmentAnswerUpdateDto model)
        {
            // The body binds from form fields, so the answer arrives as an uploaded file.
            var assignment = await _context.assignmentdgree.FindAsync(model.selutionid);

            if (assignment == null)
                return NotFound("Assignment not found");

            // Without a file nothing is saved and no notification is made, yet the response is
            // still 200 with the success message.
            if (model.answerfiel != null)
            {
                using (var memoryStream = new MemoryStream())
                {
                    await model.answerfiel.CopyToAsync(memoryStream);
                    // Any earlier answer bytes on this row are overwritten.
                    assignment.answerfiel = memoryStream.ToArray();
                }

                await _context.SaveChangesAsync();

                var courseTitle = await _context.Courses.Where(e => e.CourseId == assignment.courseid)
                          .Select(e => e.CourseTitle)
                          .FirstOrDefaultAsync();

                // A second query on the same course row fetches the creator id, which becomes the
                // notification's recipient.
                var Creatorid = await _context.Courses.Where(e => e.CourseId == assignment.courseid)
                          .Select(e => e.createdby)
                          .FirstOrDefaultAsync();

                var notification = new Notification
                {
                    UserName = Creatorid,
                    Message = "There is a student answering an assignment " + courseTitle,
                    CreatedAt = DateTime.Now,
                    IsRead = false
                };
                _context.Notifications.Add(notification);
                await _context.SaveChangesAsync();
            }

            return Ok(new { message = "Answer file updated successfully" });
        }
    }
}
