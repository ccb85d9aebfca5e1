/*
 * Signs in to the cloud service with the company-id-prefixed account and the password.
 */
using System.ComponentModel;
using KNXnetIPLittleHelper.DTO;
using KNXnetIPLittleHelper.Enum;
using KNXnetIPLittleHelper.Util;
using ManagerCenter.Data;
using Newtonsoft.Json;
using ResxEdit;

namespace KNXnetIPLittleHelper.Service
{
    public class LoginService
    {
        /// <summary>
        /// The reply text of the sign-in; error is set when the request fails or the reply's
        /// statusCode is not 200.
        /// </summary>
        public string LoginByAccount(string relativeUrl, string account, string password, out string error)
        {
            string result = WebPostGet.PostJson(relativeUrl, new { account, password }, out error);
            return StatusError(result, ref error);
        }

        /// <summary>
        /// Sets error, when it is still empty, to the text of a statusCode other than 200: the
        /// RespTypeEnum Description key read through Lang, else the unknown-code text with the code.
        /// </summary>
        internal static string StatusError(string result, ref string error)
        {
            if (error != null)
                return result;
            TRespModel<object> resp = JsonConvert.DeserializeObject<TRespModel<object>>(result);
            if (resp != null && resp.statusCode != 200)
            {
                var dic = EnumHelper<DescriptionAttribute>.GetDescriptionDictionary<RespTypeEnum>();
                error = dic.ContainsKey(resp.statusCode) ? Lang.ReadResxBystrKey(dic[resp.statusCode])
                    : Lang.ReadResxBystrKey("messageUnknownErrorCode") + resp.statusCode;
            }
            return result;
        }
    }
}
