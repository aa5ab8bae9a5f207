/*
 * Binds an answer file from form data for the row named by selutionid.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace galvotro.Models
{
    public class AssignmentAnswerUpdateDto
    {
        public int selutionid { get; set; }

        [FromForm]
        public IFormFile answerfiel { get; set; }
    }

}
