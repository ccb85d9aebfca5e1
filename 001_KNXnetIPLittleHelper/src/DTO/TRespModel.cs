/*
 * Generic reply wrapper: T sets the shape of result, while message, status code, success text and
 * timestamp stay fixed.
 */
namespace KNXnetIPLittleHelper.DTO
{
    public class TRespModel<T>
    {
        public string message { get; set; }
        public T result { get; set; }
        public int statusCode { get; set; }
        public string success { get; set; }
        public string timestamp { get; set; }
    }
}
