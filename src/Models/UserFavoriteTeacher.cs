/*
 * Links one student id to one teacher id as a favourite.
 */
namespace galvotro.Models
{
    public class UserFavoriteTeacher
    {
        public int Id { get; set; }
        public int StudentId { get; set; }
        public int TeacherId { get; set; }
    }
}
