/*
 * Reply shape whose result is a bare integer rather than an object, with success kept as a string.
 */
namespace KNXnetIPLittleHelper.DTO
{
    public class CompanyRespModel
    {
        public string timestamp { get; set; }
        public string success { get; set; }
        public int statusCode { get; set; }
        public string message { get; set; }
        public int result { get; set; }

    }
}
