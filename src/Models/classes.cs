/*
 * Pairs an integer id with a name.
 */
namespace galvotro.Models
{
    public class classes
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
