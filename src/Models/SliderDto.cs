/*
 * Takes a slider title with an image for creation, or an id, title, optional file and status for
 * an update.
 */
namespace galvotro.Models
{
    public class SliderDto
    {
        public string Title { get; set; }
        public Microsoft.AspNetCore.Http.IFormFile Image { get; set; }
    }

    public class SliderUpdateDto
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public IFormFile? File { get; set; }

        public int status { get; set; }
    }
}
