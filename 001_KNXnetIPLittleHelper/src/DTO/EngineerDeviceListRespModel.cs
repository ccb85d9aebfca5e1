/*
 * Request and reply shapes for a paged list of the remote devices bound to an engineer.
 * EngineerDeviceListParam is serialized as the request body. The reply wraps a Result page whose
 * records each describe one device with its project, online state, tunnel state and binding terms.
 * The status fields are plain integer codes, not enums.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace KNXnetIPLittleHelper.DTO
{
    public class EngineerDeviceListRespModel
    {
        public string message { get; set; }
        public Result result { get; set; }
        public int statusCode { get; set; }
        public string success { get; set; }
        public string timestamp { get; set; }

        /// <summary>
        /// One sort clause echoed back by the server; asc is a string, not a bool.
        /// </summary>
        public class OrdersItem
        {
            public string asc { get; set; }
            public string column { get; set; }
        }

        /// <summary>
        /// One device row. The online, bindStatus and bindType codes use the same numbers as
        /// EnumDeviceOnLineState, EnumBindStatus and EnumBindType, and startTime and endTime stay
        /// as strings.
        /// </summary>
        public class RecordsInfo
        {
            /// <summary>
            /// 公司名称
            /// </summary>
            public string company { get; set; }
            /// <summary>
            /// 设备ID
            /// </summary>
            public string deviceId { get; set; }
            /// <summary>
            /// 设备名称
            /// </summary>
            public string deviceName { get; set; }
            /// <summary>
            /// 是否在线 1:在线 0:离线
            /// </summary>
            public int online { get; set; }
            /// <summary>
            /// 项目名称
            /// </summary>
            public string projectName { get; set; }
            /// <summary>
            /// tunnel管道状态
            /// </summary>
            public int tunnelStatus { get; set; }
            /// <summary>
            /// 绑定状态 1:已绑定 0:未绑定
            /// </summary>
            public int bindStatus { get; set; }
            /// <summary>
            /// 绑定类型 0：直接授权 1：授权码授权
            /// </summary>
            public int bindType { get; set; }
            /// <summary>
            /// 生效起始时间
            /// </summary>
            public string startTime { get; set; }
            /// <summary>
            /// 生效结束时间
            /// </summary>
            public string endTime { get; set; }
        }

        /// <summary>
        /// Page metadata sits next to the records of this page; hitCount and searchCount arrive as
        /// strings while the counts are ints.
        /// </summary>
        public class Result
        {
            public int current { get; set; }
            public string hitCount { get; set; }
            public List<OrdersItem> orders { get; set; }
            public int pages { get; set; }
            public List<RecordsInfo> records { get; set; }
            public string searchCount { get; set; }
            public int size { get; set; }
            public int total { get; set; }
        }
    }



    /// <summary>
    /// OptIn serializes only the marked properties, and DefaultValueHandling.Ignore drops any that
    /// equal their type's default. So engineerId, pageIndex or pageSize set to 0 vanish from the
    /// JSON. projectId is left out only when null, and 0 is still written because the default of
    /// int? is null. info is left out when null but written when it is an empty string.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EngineerDeviceListParam
    {
        [JsonProperty(PropertyName = "engineerId", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public int engineerId { get; set; }
        [JsonProperty(PropertyName = "pageIndex", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public int pageIndex { get; set; }
        [JsonProperty(PropertyName = "pageSize", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public int pageSize { get; set; }
        [JsonProperty(PropertyName = "projectId", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public int? projectId { get; set; }
        [JsonProperty(PropertyName = "info", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string info { get; set; }
    }
}
