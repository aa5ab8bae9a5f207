/*
 * Records one message with nullable sender and receiver ids, alongside a Users navigation property
 * for each side.
 */
namespace galvotro.Models
{
    public class Message
    {
        public int Id { get; set; }

        public int? SenderId { get; set; }

        public int? ReceiverId { get; set; }

        public string? Text { get; set; }
        public DateTime TimeSent { get; set; }
        public Users Sender { get; set; }

        public Users Receiver { get; set; }
    }
}
