/*
 * Exposes create, read, update and delete over the Issues table and returns entities directly,
 * without the ApiResponse wrapper. Lookup by id can be reached two ways: the literal route
 * api/Issue/id, which reads id from the query string, and api/Issue/{id}, which delegates to the
 * same method. Create and Update bind an Issue from the request and persist it with one
 * SaveChangesAsync each.
 */
using galvotro.Data;
using galvotro.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace galvotro.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class IssueController : ControllerBase
    {
        private readonly IssueDbContext _context;

        public IssueController(IssueDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<IEnumerable<Issue>> Get()
        {
            return await _context.Issues.ToListAsync();
        }

        /// <summary>
        /// The template is the literal segment "id", not a parameter, so the id is read from the
        /// query string, as in api/Issue/id?id=5.
        /// </summary>
        [HttpGet("id")]
        [ProducesResponseType(typeof(Issue), 200)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> GetById(int id)
        {
            var issue = await _context.Issues.FindAsync(id);

            if (issue != null)
            {
                return Ok(issue);
            }
            else
            {
                return NotFound();
            }
        }

        /// <summary>
        /// The int constraint keeps this route from matching the literal "id" path, and the method
        /// reuses the 200/404 behavior of GetById.
        /// </summary>
        [HttpGet("{id:int}")]
        public async Task<IActionResult> GetByIdInPath(int id)
        {
            return await GetById(id);
        }

        [HttpPost]
        [ProducesResponseType(typeof(Issue), 201)]
        public async Task<IActionResult> Create(Issue issue)
        {
            await _context.Issues.AddAsync(issue);
            await _context.SaveChangesAsync();

            // GetById's route has no {id} placeholder, so the Location header refers to the new
            // issue through a query string, for example api/Issue/id?id=7.
            return CreatedAtAction(nameof(GetById), new
            {
                id = issue.Id
            }, issue);
        }

        [HttpPut("{Id}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        public async Task<IActionResult> Update(int id, Issue issue)
        {
            // The route id must equal the body's Id; otherwise the request gets 400 before
            // anything is attached.
            if (id != issue.Id) return BadRequest();
            // Attaching the entity as Modified makes SaveChangesAsync update every column from the
            // posted Issue without loading the stored row first.
            _context.Entry(issue).State = EntityState.Modified;
            await _context.SaveChangesAsync();

            return NoContent();
        }

       
        [HttpDelete("{Id}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> Delete(int id)
        {
            // The row is loaded first so that an unknown id gives 404 before anything is removed.
            var issue = await _context.Issues.FindAsync(id);

            if (issue == null)
            {
                return NotFound();
            }

            _context.Issues.Remove(issue);
            await _context.SaveChangesAsync();

            return NoContent();
        }
    }
}
