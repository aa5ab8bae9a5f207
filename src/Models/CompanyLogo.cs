/*
 * Stores logo bytes with their content type, and CreatedAt defaults to the UTC time at which the
 * object is built.
 */
namespace galvotro.Models
{
    public class CompanyLogo
    {
        public int Id { get; set; }
        public byte[] Logo { get; set; }
        public string ContentType { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
