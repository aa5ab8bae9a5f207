/*
 * A document tied to a user by id, with its type, file name, stored path and creation time.
 */
namespace galvotro.Models
{
    public class UserDocument
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string DocumentType { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
