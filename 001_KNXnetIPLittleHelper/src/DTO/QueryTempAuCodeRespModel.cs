/*
 * Reply to a temporary access code lookup; its result is one DeviceInfo giving the device's id,
 * name, MAC, company and project, with online and tunnel state as integers.
 */
namespace KNXnetIPLittleHelper.DTO
{
    public class QueryTempAuCodeRespModel
    {
        public string message { get; set; }
        public DeviceInfo result { get; set; }

        public int statusCode { get; set; }
        public string success { get; set; }

        public string timestamp { get; set; }
    }

    /// <summary>
    /// Declared at namespace level rather than nested, so other code can name it without the reply
    /// class.
    /// </summary>
    public class DeviceInfo
    {
        public string company { get; set; }
        public string deviceId { get; set; }
        public string deviceName { get; set; }
        public string mac { get; set; }
        public int online { get; set; }
        public string project { get; set; }
        public string projectName { get; set; }
        public int tunnelStatus { get; set; }
        public int type { get; set; }

    }
}
