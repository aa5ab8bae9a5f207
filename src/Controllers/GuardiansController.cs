/*
 * Read-only endpoints over the Guardians table that wrap their results in ApiResponse. The
 * parameterless Get returns every guardian, and the GetbyGuardianId route looks one guardian up by
 * key. Both overloads are named Get and are told apart only by their routes.
 */
using Microsoft.AspNetCore.Mvc;
using galvotro.Data;
using galvotro.Models;
using Microsoft.EntityFrameworkCore;

namespace galvotro.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GuardiansController : ControllerBase
    {
        private readonly IssueDbContext _context;

        public GuardiansController(IssueDbContext context)
        {
            _context = context;
        }

        // GET: api/guardians
        [HttpGet]
        public async Task<ActionResult<IEnumerable<Guardians>>> Get()
        {
            
            var guardians = await _context.Guardians.ToListAsync();
            // An empty table answers 400, not 404, with Status false and no Data.
            if (guardians == null || !guardians.Any())
            {
                return BadRequest(new ApiResponse
                {
                    Status = false,
                    Message = "No guardians found or invalid role/missing email."
                });
            }

            var response = new ApiResponse
            {
                Status = true,
                Message = "guardians fetched successfully",
                Data = guardians
            };

            // Data holds the whole table as one list, with no paging or filtering.
            return Ok(response); // Wrapped inside ApiResponse
        }


        // GET: api/guardians/GetbyGuardianId?GuardianId=123
        [HttpGet("GetbyGuardianId")]

        public async Task<ActionResult<Guardians>> Get(int GuardianId)
        {
            // FindAsync searches by primary key and can be answered from entities the context
            // already tracks before it queries the database.
            var guardian = await _context.Guardians.FindAsync(GuardianId);

            if (guardian == null)
            {
                // An unknown id gives 404, and the ApiResponse message echoes the requested id.
                return NotFound(new ApiResponse
                {
                    Status = false,
                    Message = $"No guardian found with ID {GuardianId}."
                });
            }

            var response = new ApiResponse
            {
                Status = true,
                Message = "Guardian fetched successfully.",
                Data = guardian
            };

            return Ok(response);

        }


    }
}
