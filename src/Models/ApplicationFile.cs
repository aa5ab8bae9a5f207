/*
 * One uploaded file of an application: its name, media type and raw bytes, stored in the row.
 */
namespace galvotro.Models
{
    public class ApplicationFile
    {
        public int Id { get; set; }
        public int ApplicationId { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public byte[] FileData { get; set; }
    }
}
