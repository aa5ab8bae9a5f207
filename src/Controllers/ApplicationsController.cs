/*
 * Runs an ASP.NET Core API that stores applications with their uploaded files, lists them with
 * file names, serves one file's bytes for download and returns every field of one application or
 * of all of them. Each action works through the same injected database context. File contents are
 * kept as byte arrays in the database next to the application row. The list and detail queries
 * project only file ids and names. Those file ids are the ids the download action expects.
 */
using galvotro.Data;
using galvotro.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace galvotro.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class ApplicationsController : ControllerBase
    {
        /// <summary>
        /// Supplied by dependency injection. Every action reads and writes through it.
        /// </summary>
        private readonly IssueDbContext _context;

        public ApplicationsController(IssueDbContext context)
        {
            _context = context;
        }

        // ✅ POST: api/applications/add
        [HttpPost("add")]
        public async Task<IActionResult> Add([FromForm] Application application, List<IFormFile> files)
        {
            try
            {
                // One transaction covers both saves, so the application row and its files commit
                // together. If an exception leaves the block before CommitAsync, the uncommitted
                // transaction is disposed and its work is rolled back.
                using var transaction = await _context.Database.BeginTransactionAsync();
                _context.Applications.Add(application);
                // The application is saved before any file is built so that application.Id holds
                // its saved key, which each ApplicationFile then copies as its ApplicationId.
                await _context.SaveChangesAsync();

                if (files != null && files.Any())
                {
                    foreach (var file in files)
                    {
                        // The whole upload is buffered in memory and stored as one byte array. A 5
                        // MB file therefore takes 5 MB in memory and in the FileData column.
                        using var ms = new MemoryStream();
                        await file.CopyToAsync(ms);

                        var appFile = new ApplicationFile
                        {
                            ApplicationId = application.Id,
                            FileName = file.FileName,
                            ContentType = file.ContentType,
                            FileData = ms.ToArray()
                        };

                        _context.ApplicationFiles.Add(appFile);
                    }
                    // A single save writes all file rows. When the request carries no files this
                    // save is skipped, and only the application row is committed.
                    await _context.SaveChangesAsync();
                }
                await transaction.CommitAsync();

                return Ok(new { application.Id, Message = "تم الحفظ بنجاح ✅" });
            }
            catch (Exception ex)
            {
                // Any failure becomes a 400 response carrying the exception message. The
                // transaction is never committed in this case.
                return BadRequest(new { error = ex.Message });
            }
        }

        [HttpGet("Old")]
        public async Task<IActionResult> GetApplicationsOld()
        {
            // The Files subquery selects only Id and FileName, so listing applications never loads
            // the stored file bytes.
            var result = await _context.Applications
                .Select(a => new
                {
                    a.Id,
                    a.FullName,
                    a.Email,
                    a.Phone,
                    a.Job,
                    Files = _context.ApplicationFiles
                        .Where(f => f.ApplicationId == a.Id)
                        .Select(f => new { f.Id, f.FileName })
                        .ToList()
                })
                .ToListAsync();

            return Ok(result);
        }

        [HttpGet("download/{id}")]
        public async Task<IActionResult> DownloadFile(int id)
        {
            // FindAsync looks up the file by its key, which is the file Id returned in the list
            // responses.
            var file = await _context.ApplicationFiles.FindAsync(id);
            if (file == null) return NotFound();

            // Sends the stored bytes with their saved content type and sets the download name to
            // the original file name.
            return File(file.FileData, file.ContentType, file.FileName);
        }

        [HttpGet]
        public async Task<IActionResult> GetApplications(string? college)
        {
            var query = _context.Applications.AsQueryable();

            // A null or empty college applies no filter, so every application is returned.
            if (!string.IsNullOrEmpty(college))
            {
                // The match on College is a plain equality comparison against the query value.
                query = query.Where(a => a.College == college);
            }

            var result = await query
                .Select(a => new
                {
                    a.Id,
                    a.FullName,
                    a.Email,
                    a.Phone,
                    a.Job,
                    a.College,
                    Files = _context.ApplicationFiles
                        .Where(f => f.ApplicationId == a.Id)
                        .Select(f => new { f.Id, f.FileName })
                        .ToList()
                })
                .ToListAsync();

            return Ok(result);
        }

        [HttpGet("GetByid")]
        public async Task<IActionResult> GetApplicationsByid(int? Id)
        {
            var query = _context.Applications.AsQueryable();

            // Without an Id every application is returned with all fields. With an Id the result
            // is a list of zero or one element, never a single object.
            if (Id.HasValue)
            {
                query = query.Where(a => a.Id == Id.Value);
            }

            // Projects the full application record along with its file ids and names, still
            // leaving out the file bytes.
            var result = await query
                .Select(a => new
                {
                    a.Id,
                    a.FullName,
                    a.Gender,
                    a.Nationality,
                    a.IDNumber,
                    a.DOB,
                    a.Phone,
                    a.Email,
                    a.Address,
                    a.Job,
                    a.Degree,
                    a.College,
                    a.University,
                    a.Major,
                    a.GraduationDate,
                    a.Grade,
                    a.GPA,
                    a.DesiredCollege,
                    a.DesiredDepartment,
                    a.DesiredMajor,
                    a.DesiredDegree,
                    a.DesiredDegreeDetails,
                    a.StudySystem,
                    a.Dedication,
                    a.Funding,
                    a.ResearchTitle,
                    a.PreviousEnrollment,
                    a.PreviousDetails,
                    a.PreviousDate,
                    a.PreviousMajor,
                    a.PreviousDegree,
                    a.Ref1Name,
                    a.Ref1Job,
                    a.Ref1Degree,
                    a.Ref1Phone,
                    a.Ref1Address,
                    a.Ref2Name,
                    a.Ref2Job,
                    a.Ref2Degree,
                    a.Ref2Phone,
                    a.Ref2Address,
                    a.Declaration,
                    a.ApplicantName,
                    a.Date,
                    a.Signature,
                    Files = _context.ApplicationFiles
                        .Where(f => f.ApplicationId == a.Id)
                        .Select(f => new { f.Id, f.FileName })
                        .ToList()
                })
                .ToListAsync();

            return Ok(result);
        }
    }
}
