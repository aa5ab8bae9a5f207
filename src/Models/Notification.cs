/*
 * Holds a notification's text, its creation time and a read flag that starts false; UserName is
 * typed int?.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace galvotro.Models
{
    public class Notification
    {
        public int NotificationId { get; set; }
        public string Message { get; set; }
        public DateTime CreatedAt { get; set; }

        public int? UserName { get; set; }

        public bool IsRead { get; set; }
    }
}
