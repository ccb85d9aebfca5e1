/*
 * HTTP calls to the cloud service: JSON posts to Header.ServerUrl carrying the session from
 * sign-in, and plain downloads such as the broker certificate.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace KNXnetIPLittleHelper.Util
{
    public static class WebPostGet
    {
        /// <summary>
        /// The text at the address, or null when it can't be fetched.
        /// </summary>
        public static string UrlGetData(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    return client.DownloadString(url);
                }
            }
            catch (Exception ex)
            {
                KNXNetIPDeviceManager.LogWrite.Add_log_unusual("下载失败:" + url + "," + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Posts the body as JSON to the service address plus the relative url and gives back the
        /// reply text; null with the reason in error when the request fails.
        /// </summary>
        public static string PostJson(string relativeUrl, object body, out string error)
        {
            error = null;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    if (!string.IsNullOrEmpty(Header.cookie))
                    {
                        client.Headers[HttpRequestHeader.Cookie] = "sessionId=" + Header.cookie;
                    }
                    return client.UploadString(Header.ServerUrl + relativeUrl, JsonConvert.SerializeObject(body));
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                KNXNetIPDeviceManager.LogWrite.Add_log_unusual("请求失败:" + relativeUrl + "," + ex.Message);
                return null;
            }
        }
    }
}
