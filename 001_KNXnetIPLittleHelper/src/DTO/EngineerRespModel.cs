/*
 * Request and reply shapes for listing an engineer's projects: EngineerReqParam goes out as JSON,
 * and the reply's result is a plain list of ProjectInfo entries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace KNXnetIPLittleHelper.DTO
{

    public class EngineerRespModel
    {
        public string message { get; set; }
        public List<ProjectInfo> result { get; set; }
        public int statusCode { get; set; }
        public string success { get; set; }
        public string timestamp { get; set; }
    }

    public class ProjectInfo
    {
        public string createTime { get; set; }
        public string projectCode { get; set; }
        public int projectId { get; set; }
        public string projectName { get; set; }
        public string remark { get; set; }
        public string updateTime { get; set; }
    }



    /// <summary>
    /// Only engineerId is serialized, and only when it is non-zero, so an unset parameter yields an
    /// empty JSON object.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EngineerReqParam
    {
        [JsonProperty(PropertyName = "engineerId", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public int engineerId { get; set; }
    }
}
