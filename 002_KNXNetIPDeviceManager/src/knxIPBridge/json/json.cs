/*
 * Decodes a JSON reply into getDomainResult through one shared JavaScriptSerializer, matching
 * public fields by name.
 */
using System.Web.Script.Serialization;

namespace KnxIPBridge.json
{
    #region 返回值格式
    public struct getDomainResult
    {
        public bool success;
        public string traceNo;
        public int statusCode;
        public string result;
    }
    #endregion 

    internal static class jsondecode
    {
        private static readonly JavaScriptSerializer JSS = new JavaScriptSerializer();

        #region 申请域名返回值
        /// <summary>
        /// A member absent from pJsonData leaves the matching field at its default, for example
        /// statusCode 0 and success false.
        /// </summary>
        public static getDomainResult decodeGetDomainResult(string pJsonData)
        {
            getDomainResult tmpResData = JSS.Deserialize<getDomainResult>(pJsonData);
            return tmpResData;
        }
        #endregion
    }
}
