/*
 * Declares Chatbotcs with no members, so its instances hold no data.
 */
namespace galvotro.Models
{
    public class Chatbotcs
    {
    }
}
