/*
 * Reply that carries one engineer account record, nested as EngineerInfo, beside the same status,
 * message, success and timestamp fields as the generic wrapper.
 */
namespace KNXnetIPLittleHelper.DTO
{
    public class QueryEngineerRespModel
    {
        public string message { get; set; }
        public EngineerInfo result { get; set; }
        
        public int statusCode { get; set; }
        public string success { get; set; }
        
        public string timestamp { get; set; }

        public class EngineerInfo
        {
            public string userId { get; set; }
            public int roleId { get; set; }
            public int isLogin { get; set; }
            public string engineerId { get; set; }
            /// <summary>
            /// Nullable, unlike the other numbers, so a missing company id stays null instead of
            /// becoming 0.
            /// </summary>
            public int? companyId { get; set; }
            public string companyName { get; set; }
        }
    }
}
