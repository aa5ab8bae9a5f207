/*
 * Exposes an HTTP API over the Users table of IssueDbContext. It creates users, fetches them by
 * id, by creator or by role, and logs them in with a token from JwtService. It also updates
 * profile fields and images and stores uploaded documents on disk with a UserDocuments row.
 * Several actions read the caller's "Email" claim and look that address up in Users, so that only
 * the same user or a holder of role "1" may edit a user, and only role "1" may change roles or
 * create role-"1" users. Student listings turn stored image bytes into data URIs, with
 * GetContentType choosing the MIME type.
 */
using galvotro.Data;
using galvotro.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System.IO;
using System.Security.Claims;
namespace galvotro.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class UsersController : ControllerBase
    {
        /// <summary>
        /// Database context used by every action; each action saves its own changes with
        /// SaveChangesAsync.
        /// </summary>
        private readonly IssueDbContext _context;
        /// <summary>
        /// Handed to JwtService at login to build the token.
        /// </summary>
        private readonly IConfiguration _config;
        /// <summary>
        /// Supplies ContentRootPath, under which UploadDocument writes files.
        /// </summary>
        private readonly IWebHostEnvironment _env;

        public UsersController(IssueDbContext context, IConfiguration config, IWebHostEnvironment env)
        {
            _context = context;
            _config = config;
            _env = env;
        }



        [HttpPost]
        public async Task<IActionResult> CreateUser([FromBody] Users user)
        {
            // Email and PasswordHash are both required, and whitespace-only values count as
            // missing, giving 400 before any database query.
            if (user == null || string.IsNullOrWhiteSpace(user.Email) || string.IsNullOrWhiteSpace(user.PasswordHash))
            {
                return BadRequest("Invalid user data.");
            }

            // An existing row with the same Email gives 409 and nothing is added.
            var existingUser = await _context.Users.FirstOrDefaultAsync(u => u.Email == user.Email);
            if (existingUser != null)
            {
                return Conflict("Email already exists.");
            }

            // Asking for role "1" requires the caller's "Email" claim to belong to a user who
            // already has role "1"; any other role value skips this check.
            if (user.UserRole == "1" && !await _context.Users.AnyAsync(u => u.UserRole == "1" && u.Email == User.FindFirstValue("Email")))
                return Forbid();

            // Server local time, overwriting any CreatedAt sent by the client.
            user.CreatedAt = DateTime.Now;


            _context.Users.Add(user);
            await _context.SaveChangesAsync();
            
            // user.Id as it stands after saving becomes the route value, so the Location header
            // points at GetUserById for the new row.
            return CreatedAtAction(nameof(GetUserById), new { id = user.Id }, user);
        }

        [HttpGet("{id}")]
        public async Task<IActionResult> GetUserById(int id)
        {
            // FindAsync looks up by primary key and may return an entity this context already
            // tracks without querying.
            var user = await _context.Users.FindAsync(id);
            if (user == null)
            {
                return NotFound();
            }

            // Returns the full Users entity wrapped in ApiResponse.
            return Ok(new ApiResponse
            {
                Status = true,
                Message = "students fetched successfully.",
                Data = user
            });
        }


        [HttpGet("getBycreatedby")]
        public async Task<IActionResult> getBycreatedby([FromQuery] List<int> createdby)
        {
            // An absent or empty list gives 400 with an ApiResponse body.
            if (createdby == null || !createdby.Any())
            {
                return BadRequest(new ApiResponse
                {
                    Status = false,
                    Message = "At least one 'createdby' ID must be provided.",
                    Data = null
                });
            }

            // ค้นหาผู้ใช้ที่ตรงกับ createdby
            var users = await _context.Users.Where(u => createdby.Contains(u.Id)).ToListAsync();
            // If none of the IDs exist as users, the request ends in 404 before any student query.
            if (users == null || !users.Any())
            {
                return NotFound(new ApiResponse
                {
                    Status = false,
                    Message = "No users found for the provided IDs.",
                    Data = null
                });
            }

            // ตรวจสอบบทบาทของผู้ใช้
            var isMasterAdmin = users.Any(u => u.UserRole == "1" && u.Email == User.FindFirstValue("Email"));

            // Filled by exactly one of the two branches below.
            List<Users> students;

            if (isMasterAdmin)
            {
                // Master Admin ดึงนักเรียนทั้งหมดไม่จำกัด createdby
                students = await _context.Users
                    .Where(u => u.UserRole == "student")
                    .ToListAsync();
            }
            else
            {
                // Admin ปกติดึงนักเรียนที่ตรงกับ createdby
                var createdbyStr = createdby.Select(id => id.ToString()).ToList();
                // cratedby is stored as text, so the integer IDs are converted first; for
                // createdby=[3,7] only cratedby values "3" or "7", spelled exactly so, match.
                students = await _context.Users
                    .Where(u => createdbyStr.Contains(u.cratedby) && u.UserRole == "student")
                    .ToListAsync();
            }

            // No matching students gives 404 rather than an empty list.
            if (students == null || !students.Any())
            {
                return NotFound(new ApiResponse
                {
                    Status = false,
                    Message = "No students found.",
                    Data = null
                });
            }

            // The projection runs in memory on the loaded list so GetContentType can inspect each
            // img; PNG bytes become "data:image/png;base64,..." and a null img becomes null.
            var studentsWithImage = students.Select(u => new
            {
                u.Id,
                u.fullname,
                u.Email,
                u.phone,
                u.Classroom,
                ImageData = u.img != null ? $"data:{GetContentType(u.img)};base64,{Convert.ToBase64String(u.img)}" : null
            }).ToList();

            return Ok(new ApiResponse
            {
                Status = true,
                Message = "Students fetched successfully.",
                Data = studentsWithImage
            });
        }


        [HttpGet("getBycreatedbyold")]
        public async Task<IActionResult> getBycreatedbyold([FromQuery] string cratedby)
        {
            // Only a missing parameter is rejected; an empty string goes on and matches rows whose
            // cratedby is empty.
            if (cratedby == null )
            {
                return BadRequest(new ApiResponse
                {
                    Status = false,
                    Message = "Invalid method.",
                    Data = null
                });
            }

            var students = await _context.Users
               .Where(u => u.cratedby == cratedby && u.UserRole == "student")
               .Select(u => new
               {
                   u.Id,
                   u.fullname,
                   u.Email,
                   u.phone,
                   u.Classroom,
                   ImageData = u.img != null ? $"data:{GetContentType(u.img)};base64,{Convert.ToBase64String(u.img)}" : null
               }).ToListAsync();
            // This 404 carries no ApiResponse body, unlike getBycreatedby.
            if (students == null || students.Count == 0)
            {
                return NotFound();
            }

            return Ok(new ApiResponse
            {
                Status = true,
                Message = "students fetched successfully.",
                Data = students
            });
        }


        [AllowAnonymous]
        [HttpPost("LoginUser")]
        public IActionResult Loginn(sinup user)
        {
            var existingUser = _context.Users
                .Where(u => u.Email == user.Email && u.PasswordHash == user.PasswordHash)
                .FirstOrDefault(); // Returns the first matching user or null

            if (existingUser != null)
            {
                // Generate token
                var jwtService = new JwtService(_config);
                string token = jwtService.GenerateToken(user.Email, user.PasswordHash);

                // Return token along with email and user role, and ID
                return Ok(new
                {
                    Token = token,
                    Email = user.Email,
                    ID = existingUser.Id, // Add ID from the fetched user
                    Role = existingUser.UserRole, // Role exists in Users table
                    fullname = existingUser.fullname
                });
            }
            else
            {
                // A failed match still answers 200 with the plain body "Failure", so clients must
                // inspect the body rather than the status code.
                return Ok("Failure");
            }
        }




        [HttpPut("{id}")]
        
        public async Task<IActionResult> UpdateUser(int id, [FromBody] UpdateUserDto dto)
        {
            var user = await _context.Users.FindAsync(id);
            if (user == null)
            {
                return NotFound();
            }

            var caller = await _context.Users.FirstOrDefaultAsync(u => u.Email == User.FindFirstValue("Email"));
            // && binds tighter than ||, so this means caller == null || (caller.Id != id &&
            // caller.UserRole != "1"): role "1" may edit anyone, others only themselves.
            if (caller == null || caller.Id != id && caller.UserRole != "1")
                return Forbid();

            // An empty Email means no change; an Email held by another user gives 409 before
            // anything is saved.
            if (!string.IsNullOrEmpty(dto.Email))
            {
                if (await _context.Users.AnyAsync(u => u.Email == dto.Email && u.Id != id))
                    return Conflict("Email already exists.");
                user.Email = dto.Email;
            }

            if (!string.IsNullOrEmpty(dto.PasswordHash))
            {
                user.PasswordHash = dto.PasswordHash;
            }

            // phone and fullname use null checks, so an empty string does overwrite them, unlike
            // Email and PasswordHash.
            if (dto.phone != null)
            {
                user.phone = dto.phone;
            }

            if (dto.fullname != null)
            {
                user.fullname = dto.fullname;
            }

            if (dto.Classroom.HasValue)
            {
                user.Classroom = dto.Classroom;
            }

            // A userRole sent by a caller without role "1" is ignored rather than rejected.
            if (dto.userRole != null && caller.UserRole == "1")
            {
                user.UserRole = dto.userRole;
            }

            if (dto.countofapprove.HasValue)
            {
                user.countofapprove = dto.countofapprove;
            }


            // The upload is buffered whole in memory and replaces img; GetContentType later infers
            // its type from these bytes.
            if (dto.File != null && dto.File.Length > 0)
            {
                using (var ms = new MemoryStream())
                {
                    await dto.File.CopyToAsync(ms);
                    user.img = ms.ToArray();
                }
            }

            // The user changes are committed before the notification is considered.
            await _context.SaveChangesAsync(); // Save changes first

            // Add notification after SaveChanges
            var notification = new Notification
            {
                UserName = user.Id,
                Message = $"The number of rooms has been increased to {user.countofapprove}",
                CreatedAt = DateTime.Now
            };

            // The notification is added only when countofapprove was sent, so otherwise the second
            // save writes nothing; UserName receives the user's Id.
            if (dto.countofapprove.HasValue)
                _context.Notifications.Add(notification);
            await _context.SaveChangesAsync(); // Save notification

            return NoContent();
        }










        [HttpGet("getstudent")]
        public async Task<IActionResult> getstudent()
        {
            // Returns every student with raw img bytes, which the JSON serializer writes as plain
            // base64 without the data URI prefix that getBycreatedby adds.
            var users = await _context.Users
                    .Where(u => u.UserRole == "student")
                    .Select(u => new
                    {
                        u.Id,
                        u.fullname,
                        u.Email,
                        u.phone,
                        u.Classroom,
                        u.img
                    }).ToListAsync();

            if (users == null)
            {
                return NotFound();
            }

            return Ok(new ApiResponse
            {
                Status = true,
                Message = "students fetched successfully.",
                Data = users
            });
        }

        [HttpGet("GetAllUsers")]
        public async Task<IActionResult> GetAllUsers()
        {
            // Loads the whole Users table into memory and returns the full entities.
            var users = await _context.Users.ToListAsync();
            return Ok(new ApiResponse
            {
                Status = true,
                Message = "Users fetched successfully.",
                Data = users
            });
        }

        /// <summary>
        /// Chooses a MIME type from the leading bytes; fewer than four bytes, or no known
        /// signature, gives application/octet-stream.
        /// </summary>
        private static string GetContentType(byte[] fileBytes)
        {
            if (fileBytes.Length < 4) return "application/octet-stream";

            // The first four bytes become an uppercase hex string without dashes, so the checks
            // below compare text prefixes.
            var firstBytes = BitConverter.ToString(fileBytes.Take(4).ToArray()).Replace("-", ""); // แปลงเป็น Hex String

            if (firstBytes.StartsWith("FFD8")) return "image/jpeg"; // JPEG
            // The MP4 test that follows needs at least eight bytes because it reads positions 4 to
            // 7 rather than a prefix.
            if (firstBytes.StartsWith("8950")) return "image/png"; // PNG

            // Check for MP4 signature
            if (fileBytes.Length >= 8 &&
                fileBytes[4] == 0x66 && fileBytes[5] == 0x74 && fileBytes[6] == 0x79 && fileBytes[7] == 0x70) return "video/mp4"; // MP4

            return "application/octet-stream"; // ค่าเริ่มต้นสำหรับไฟล์ที่ไม่รู้จัก
        }











        [HttpPut("ImageOnly/{id}")]
        public async Task<IActionResult> UpdateImageByid(int id, [FromForm] UpdateUserDto dto)
        {
            var user = await _context.Users.FindAsync(id);
            if (user == null)
            {
                return NotFound();
            }

            var caller = await _context.Users.FirstOrDefaultAsync(u => u.Email == User.FindFirstValue("Email"));
            // Same rule as UpdateUser: role "1" may edit anyone, others only their own record.
            if (caller == null || caller.Id != id && caller.UserRole != "1")
                return Forbid();

            if (!string.IsNullOrEmpty(dto.Email))
            {
                if (await _context.Users.AnyAsync(u => u.Email == dto.Email && u.Id != id))
                    return Conflict("Email already exists.");
                user.Email = dto.Email;
            }

            if (!string.IsNullOrEmpty(dto.PasswordHash))
            {
                user.PasswordHash = dto.PasswordHash;
            }

            if (dto.phone != null)
            {
                user.phone = dto.phone;
            }

            if (dto.fullname != null)
            {
                user.fullname = dto.fullname;
            }

            if (dto.Classroom.HasValue)
            {
                user.Classroom = dto.Classroom;
            }

            if (dto.userRole != null && caller.UserRole == "1")
            {
                user.UserRole = dto.userRole;
            }

            if (dto.countofapprove.HasValue)
            {
                user.countofapprove = dto.countofapprove;
            }

            if (dto.workplace != null)
            {
                user.workplace = dto.workplace;
            }
            if (dto.skills != null)
            {
                user.skills = dto.skills;
            }


            if (dto.File != null && dto.File.Length > 0)
            {
                using (var ms = new MemoryStream())
                {
                    await dto.File.CopyToAsync(ms);
                    user.img = ms.ToArray();
                }
            }
            // Single save; an Email conflict returns earlier, leaving nothing written.
            await _context.SaveChangesAsync();

            return NoContent();
        }


        [HttpPost("UploadDocument")]
        public async Task<IActionResult> UploadDocument([FromForm] int userId, [FromForm] string documentType, [FromForm] IFormFile file)
        {
            if (file == null || file.Length == 0) return BadRequest("No file uploaded.");

            var uploadsFolder = Path.Combine(_env.ContentRootPath, "Uploads");
            if (!Directory.Exists(uploadsFolder)) Directory.CreateDirectory(uploadsFolder);

            // GetFileName drops any directory parts the client sent, so "a/b/c.pdf" becomes
            // "c.pdf".
            var fileName = Path.GetFileName(file.FileName);
            if (string.IsNullOrWhiteSpace(fileName)) return BadRequest("Invalid file name.");

            var uploadsRoot = Path.GetFullPath(uploadsFolder);
            // The trailing separator keeps the StartsWith check below from accepting a sibling
            // folder such as "UploadsX".
            if (!uploadsRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                uploadsRoot += Path.DirectorySeparatorChar;
            }

            var filePath = Path.GetFullPath(Path.Combine(uploadsRoot, $"{Guid.NewGuid()}_{fileName}"));
            // Rejects any resolved path outside the uploads folder; the ordinal comparison is
            // case-sensitive.
            if (!filePath.StartsWith(uploadsRoot, StringComparison.Ordinal))
            {
                return BadRequest("Invalid file name.");
            }

            // FileMode.Create would overwrite an existing file, but the GUID prefix gives each
            // upload a new name.
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }

            var document = new UserDocument
            {
                UserId = userId,
                DocumentType = documentType,
                FileName = fileName,
                FilePath = filePath,
                CreatedAt = DateTime.Now
            };

            _context.UserDocuments.Add(document);
            // The file is already on disk here, so if this save fails the file remains without a
            // matching row.
            await _context.SaveChangesAsync();

            return Ok(document);
        }

        [HttpGet("UploadDocument/{userId}")]
        public async Task<IActionResult> GetDocuments(int userId)
        {
            var documents = await _context.UserDocuments
                .Where(d => d.UserId == userId)
                .ToListAsync();

            return Ok(documents);
        }
    }
}
