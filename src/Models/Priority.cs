/*
 * Declares three priority levels with underlying values 0 to 2, rising from Low.
 */
namespace galvotro.Models
{
    public enum Priority
    {
        Low,
        Medium,
        High
    }
}
