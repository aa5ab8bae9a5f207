/*
 * Wraps a reply: a nullable status, a message, an untyped data payload and an optional count.
 */
namespace galvotro.Models
{
    public class ApiResponse
    {
        public bool? Status { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
        public int? count { get; set; }

    }

}
