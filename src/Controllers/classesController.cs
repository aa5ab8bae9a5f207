/*
 * Creates, fetches, lists and renames class records. Name uniqueness is checked in code by
 * querying the table before each insert or rename, returning 409 on a match. Single fetches and
 * listings wrap the entities in ApiResponse.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using galvotro.Data;
using galvotro.Models;
using Microsoft.EntityFrameworkCore;

namespace galvotro.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class classesController : ControllerBase
    {
        private readonly IssueDbContext _context;
        private readonly IConfiguration _config;

        public classesController(IssueDbContext context, IConfiguration config)
        {
            _context = context;
            _config = config;
        }


        [HttpPost]
        public async Task<IActionResult> CreateClass([FromBody] classes classess)
        {
            // A missing body or a blank or whitespace-only name is rejected with 400 before any
            // query.
            if (classess == null || string.IsNullOrWhiteSpace(classess.name))
            {
                return BadRequest("Invalid classes data.");
            }

            // A class with exactly this name already stored causes 409, and nothing is inserted.
            var existingClass = await _context.classes.FirstOrDefaultAsync(u => u.name == classess.name);
            if (existingClass != null)
            {
                return Conflict("classes already exists.");
            }


            // After the save, the database-generated id is available on the entity for the
            // Location header.
            _context.classes.Add(classess);
            await _context.SaveChangesAsync();

            // Returns 201 with a Location pointing at GetclassesById for the new id, and the
            // entity itself as the body.
            return CreatedAtAction(nameof(GetclassesById), new { id = classess.id }, classess);
        }

        [HttpGet("{id}")]
        public async Task<IActionResult> GetclassesById(int id)
        {
            // A missing id gives a bare 404 with no ApiResponse wrapper, unlike the found case.
            var classess = await _context.classes.FindAsync(id);
            if (classess == null)
                return NotFound();

            return Ok(new ApiResponse
            {
                Status = true,
                Message = "classess fetched successfully.",
                Data = classess
            });
        }


        [HttpGet("GetAllClasses")]
        public async Task<IActionResult> GetAllClasses()
        {
            // Every row is returned unfiltered and unpaged.
            var classes = await _context.classes.ToListAsync();
            return Ok(new ApiResponse
            {
                Status = true,
                Message = "classes fetched successfully.",
                Data = classes
            });
        }



        [HttpPut("{id}")]
        public async Task<IActionResult> Updateclass(int id, [FromBody] classes dto)
        {
            var classes = await _context.classes.FindAsync(id);
            if (classes == null)
                return NotFound();

            // The row being updated is excluded, so resubmitting its own current name does not
            // conflict.
            if (await _context.classes.AnyAsync(c => c.name == dto.name && c.id != id))
                return Conflict("classes already exists.");

            // Update only provided fields
            if (!string.IsNullOrEmpty(dto.name))
                classes.name = dto.name;

 
            // When the name is empty or unchanged, the save has nothing to write; the response is
            // 204 either way.
            await _context.SaveChangesAsync();
            return NoContent();
        }

      

    }

}
