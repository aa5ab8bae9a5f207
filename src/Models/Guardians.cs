/*
 * A guardian row: a numeric key and a full name only.
 */
namespace galvotro.Models
{
    public class Guardians
    {
        public int Id { get; set; }
        public string fullname { get; set; }
    }
}
