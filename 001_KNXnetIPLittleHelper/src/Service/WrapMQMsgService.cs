/*
 * Wraps a *base64# frame into the pass-through message the broker carries between this PC and the
 * device, and unwraps one.
 */
using System.Text;
using KnxIPBridge.Model;
using KNXNetIPDeviceManager.Model;
using Newtonsoft.Json;

namespace KNXnetIPLittleHelper.Service
{
    public class WrapMQMsgService
    {
        public string MakeMsgReturnJson(byte[] data, string deviceUid, string engineerId)
        {
            return JsonConvert.SerializeObject(new ShadowDownThroughMsgModel
            {
                deviceId = deviceUid,
                engineerId = engineerId,
                type = ShadowType.SHADOW_PASS_THROUGH,
                payload = Encoding.UTF8.GetString(data)
            });
        }

        /// <summary>
        /// The payload bytes, for CommandHelper.ParsingMessage, and the device id of the message;
        /// deviceUid when the message names none.
        /// </summary>
        public byte[] DeserializeMsg(string json, string deviceUid, out string devUid)
        {
            ShadowDownThroughMsgModel msg = JsonConvert.DeserializeObject<ShadowDownThroughMsgModel>(json);
            devUid = msg.deviceId ?? deviceUid;
            return Encoding.UTF8.GetBytes(msg.payload);
        }
    }
}
