/*
 * An issue row with a title and description, plus priority and type taken from enums.
 */
namespace galvotro.Models
{
    public class Issue
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Priority Priority { get; set; }
        public IssueType IssueType { get; set; }
    }
}
