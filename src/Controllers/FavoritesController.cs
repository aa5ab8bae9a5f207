/*
 * Manages students' favorite teachers. It lists teacher users as lightweight objects, returns the
 * teacher ids a student has saved, and replaces that saved set as a whole. Favorites are stored as
 * StudentId/TeacherId pairs in UserFavoriteTeachers, so GetFavorites reads back what SaveFavorites
 * last wrote.
 */
using galvotro.Data;
using galvotro.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace galvotro.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class FavoritesController : ControllerBase
    {
        private readonly IssueDbContext _context;

        public FavoritesController(IssueDbContext context)
        {
            _context = context;
        }

        [HttpGet("teachers")]
        public async Task<ActionResult<IEnumerable<object>>> GetTeachers()
        {
            // Picks only users whose UserRole is the string "teacher" and projects them into
            // anonymous objects, so fullname, Classroom and img reach the client as Name, Subject
            // and Photo.
            var teachers = await _context.Users
                .Where(u => u.UserRole == "teacher")
                .Select(t => new
                {
                    t.Id,
                    Name = t.fullname,
                    Subject = t.Classroom,
                    Photo = t.img,
                    t.rating
                })
                .ToListAsync();

            return Ok(teachers);
        }



        [HttpGet("{studentId}")]
        public async Task<ActionResult<List<int>>> GetFavorites(int studentId)
        {
            // A student with no favorites gets 200 with an empty array, not 404.
            var teacherIds = await _context.UserFavoriteTeachers
                .Where(f => f.StudentId == studentId)
                .Select(f => f.TeacherId)
                .ToListAsync();

            return Ok(teacherIds);
        }

        [HttpPost("{studentId}")]
        public async Task<IActionResult> SaveFavorites(int studentId, [FromBody] List<int> teacherIds)
        {
            // The query does not run here; RemoveRange enumerates it and marks each existing row
            // for deletion, and nothing reaches the database until SaveChangesAsync.
            var existing = _context.UserFavoriteTeachers.Where(f => f.StudentId == studentId);
            _context.UserFavoriteTeachers.RemoveRange(existing);

            foreach (var id in teacherIds)
            {
                _context.UserFavoriteTeachers.Add(new UserFavoriteTeacher
                {
                    StudentId = studentId,
                    TeacherId = id
                });
            }

            // One SaveChangesAsync applies the deletions and insertions together and so replaces
            // the set: an existing {3, 5} posted with [5, 7] ends as {5, 7}, and posting an empty
            // list clears every favorite.
            await _context.SaveChangesAsync();
            return Ok();
        }



    }
}
