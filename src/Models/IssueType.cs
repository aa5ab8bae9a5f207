/*
 * Declares three issue kinds whose underlying values are 0, 1 and 2 in order.
 */
namespace galvotro.Models
{
    public enum IssueType
    {
        Feature,
        Bug,
        Documentation
    }
}
