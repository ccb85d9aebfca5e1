/*
 * Holds one server region: its broker address and login, whether it is the default, its SSL
 * status, and the certificate file's id, name, download location and MD5 checksum.
 */
namespace KNXnetIPLittleHelper.DTO
{
    public class AvailableAreaRespModel
    {

        public int availableAreaId { get; set; }
        public string cafileId { get; set; }
        public string cafileName { get; set; }
        public string cafileUrl { get; set; }
        public string createTime { get; set; }
        public int isDefault { get; set; }
        public string name { get; set; }
        public string password { get; set; }
        public int sslStatus { get; set; }
        public string updateTime { get; set; }
        public string url { get; set; }
        public string username { get; set; }
        public string cafileMd5 { get; set; }
    }
}
