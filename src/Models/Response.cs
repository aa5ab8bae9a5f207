/*
 * Wraps any payload in a single Data property, which tests read as "data".
 */
namespace galvotro.Models
{
    public class Response<T>
    {
        public Response(T data)
        {
            Data = data;
        }

        public T Data { get; set; }
    }
}
