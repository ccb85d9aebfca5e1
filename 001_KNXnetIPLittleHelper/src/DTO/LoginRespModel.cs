/*
 * Describes the JSON body of a sign-in reply as plain classes. An envelope holds a message, a
 * status code, a success flag and a timestamp around a Result that carries the session and the
 * signed-in user. The user holds lists of departments and roles plus a job record, and departments
 * nest as a tree of ChildrenItem nodes. Property names mirror the JSON keys and the classes hold
 * no logic, so each shape must follow what the server sends.
 */
using System.Collections.Generic;

namespace KNXnetIPLittleHelper.DTO
{
    /// <summary>
    /// Envelope of the reply. success arrives as a string, not a bool, and timestamp is a long here
    /// while the other reply envelopes in this namespace carry it as a string.
    /// </summary>
    public class LoginRespModel
    {
        public string message { get; set; }
        public Result result { get; set; }
        public int statusCode { get; set; }
        public string success { get; set; }
        public long timestamp { get; set; }

        /// <summary>
        /// One login session. appId is nullable, so a JSON null reads as null; tenantId and userId
        /// are plain ints, and Newtonsoft.Json would reject a null there.
        /// </summary>
        public class Result
        {
            public int? appId { get; set; }
            public string gmtLogin { get; set; }
            public string gmtOnline { get; set; }
            public string ipAddress { get; set; }
            public KickOffBy kickOffBy { get; set; }
            public string sessionId { get; set; }
            public int tenantId { get; set; }
            public string uniqueDeviceId { get; set; }
            public string userAgent { get; set; }
            public int userId { get; set; }
            public UserModel userModel { get; set; }
        }

    }

    /// <summary>
    /// Department tree node whose children are nodes of the same type, so nesting can go to any
    /// depth.
    /// </summary>
    public class ChildrenItem
    {
        public List<ChildrenItem> children { get; set; }
        public int memberCount { get; set; }
        public string name { get; set; }
    }

    public class DepartmentModelListItem
    {
        public List<ChildrenItem> children { get; set; }
        public int memberCount { get; set; }
        public string name { get; set; }
    }

    public class RoleModelListItem
    {
        public int appId { get; set; }
        public string description { get; set; }
        public int gmtCreated { get; set; }
        public int gmtModified { get; set; }
        public int id { get; set; }
        public string roleName { get; set; }
        public string status { get; set; }
    }

    public class UserMetaModel
    {
        public int gmtCreated { get; set; }
        public int gmtModified { get; set; }
        public int id { get; set; }
        public int jobId { get; set; }
        public string jobTitle { get; set; }
        public string status { get; set; }
        public int titleId { get; set; }
        public string titleName { get; set; }
        public string workNumber { get; set; }
    }

    /// <summary>
    /// Has the same fields as LoginRespModel.Result but a non-nullable appId, and it refers to
    /// itself through kickOffBy, so a chain of sessions can nest.
    /// </summary>
    public class KickOffBy
    {
        public int appId { get; set; }
        public string gmtLogin { get; set; }
        public string gmtOnline { get; set; }
        public string ipAddress { get; set; }
        public KickOffBy kickOffBy { get; set; }
        public string sessionId { get; set; }
        public int tenantId { get; set; }
        public string uniqueDeviceId { get; set; }
        public string userAgent { get; set; }
        public int userId { get; set; }
        public UserModel userModel { get; set; }
    }

    /// <summary>
    /// The signed-in account. Its gmt* fields are nullable longs, unlike the int gmtCreated and
    /// gmtModified in RoleModelListItem and UserMetaModel, and flags such as isBlocked and isLocked
    /// are strings rather than bools.
    /// </summary>
    public class UserModel
    {
        public string account { get; set; }
        public int appId { get; set; }
        public string avatar { get; set; }
        public List<DepartmentModelListItem> departmentModelList { get; set; }
        public string email { get; set; }
        public string gender { get; set; }
        public long? gmtBirthday { get; set; }
        public long? gmtCreated { get; set; }
        public long? gmtDestroy { get; set; }
        public long? gmtDestroyRequest { get; set; }
        public long? gmtDestroyTime { get; set; }
        public long? gmtModified { get; set; }
        public int id { get; set; }
        public string isBlocked { get; set; }
        public string isLocked { get; set; }
        public string isNeedDestroy { get; set; }
        public string isUnderDestroy { get; set; }
        public string isUsernameFroze { get; set; }
        public string language { get; set; }
        public long lastLoginTime { get; set; }
        public string nickname { get; set; }
        public int? numberAreaCode { get; set; }
        public string phoneAreaCode { get; set; }
        public string phoneNumber { get; set; }
        public string realName { get; set; }
        public List<RoleModelListItem> roleModelList { get; set; }
        public string status { get; set; }
        public int tenantId { get; set; }
        public UserMetaModel userMetaModel { get; set; }
    }

}
