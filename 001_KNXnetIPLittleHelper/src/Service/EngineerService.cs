/*
 * The cloud service's calls for the engineer: company lookups, the engineer record, projects,
 * devices and their states, and the device's broker area and message subscription. Each returns
 * the reply text for the caller's DTO, null when the request fails. The session from sign-in
 * travels with every request, the company and user ids in the address.
 */
using System.Collections.Generic;
using KNXnetIPLittleHelper.DTO;
using KNXnetIPLittleHelper.Util;

namespace KNXnetIPLittleHelper.Service
{
    public class EngineerService
    {
        private static string Url(string path, int companyId, int userId)
        {
            return path + "?companyId=" + companyId + "&userId=" + userId;
        }

        public string GetCompanyIdByName(string companyName, out string error)
        {
            return WebPostGet.PostJson("/company/getIdByName", new { companyName }, out error);
        }

        public string SearchCompanyByCompanyName(string companyName, out string error)
        {
            return WebPostGet.PostJson("/company/search", new { companyName }, out error);
        }

        public string QueryEngineerByUserId(string userId, string sessionId, out string error)
        {
            return WebPostGet.PostJson("/engineer/queryByUserId", new { userId, sessionId }, out error);
        }

        public string GetProjectList(int engineerId, int companyId, int userId, out string error)
        {
            return WebPostGet.PostJson(Url("/engineer/projects", companyId, userId), new EngineerReqParam { engineerId = engineerId }, out error);
        }

        public string GetDeviceList(int companyId, int userId, EngineerDeviceListParam param)
        {
            string error;
            return WebPostGet.PostJson(Url("/device/page", companyId, userId), param, out error);
        }

        /// <summary>
        /// error is also set when the reply's statusCode is not 200.
        /// </summary>
        public string QueryDeviceState(int companyId, int userId, List<string> deviceIds, out string error)
        {
            string result = WebPostGet.PostJson(Url("/device/state", companyId, userId), deviceIds, out error);
            return LoginService.StatusError(result, ref error);
        }

        /// <summary>
        /// error is also set when the reply's statusCode is not 200.
        /// </summary>
        public string CheckDeviceIsOccupied(int companyId, int userId, string deviceId, out string error)
        {
            string result = WebPostGet.PostJson(Url("/device/occupied", companyId, userId), new { deviceId }, out error);
            return LoginService.StatusError(result, ref error);
        }

        /// <summary>
        /// error is also set when the reply's statusCode is not 200.
        /// </summary>
        public string GetAvailableArea(int companyId, int userId, string deviceId, out string error)
        {
            string result = WebPostGet.PostJson(Url("/device/availableArea", companyId, userId), new { deviceId }, out error);
            return LoginService.StatusError(result, ref error);
        }

        /// <summary>
        /// error is also set when the reply's statusCode is not 200.
        /// </summary>
        public string SubscribeDeviceMessage(int companyId, int userId, string deviceId, out string error)
        {
            string result = WebPostGet.PostJson(Url("/device/subscribe", companyId, userId), new { deviceId }, out error);
            return LoginService.StatusError(result, ref error);
        }

        /// <summary>
        /// error is also set when the reply's statusCode is not 200.
        /// </summary>
        public string DisableDeviceMessage(int companyId, int userId, string deviceId, out string error)
        {
            string result = WebPostGet.PostJson(Url("/device/disable", companyId, userId), new { deviceId }, out error);
            return LoginService.StatusError(result, ref error);
        }

        public string GetDeviceByTempAuCode(int companyId, int userId, string tempAuCode, out string error)
        {
            return WebPostGet.PostJson(Url("/device/tempAuCode", companyId, userId), new { tempAuCode }, out error);
        }
    }
}
