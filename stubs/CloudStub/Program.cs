/*
 * Stand-in for the company's cloud service and for the KNX IP gateways behind the MQTT broker.
 * It serves on 127.0.0.1 every request that LoginService and EngineerService send, answering from
 * CloudData.json beside it (changes stay in memory), and plays each online gateway: a state
 * request frame that reaches iot/et/ips/device/{id} is answered as Response on
 * iot/et/ips/pc/{id}; other frames are only logged.
 *
 *     mono CloudStub.exe [http://127.0.0.1:8080/]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace CloudStub
{
    public static class Program
    {
        private static JObject data;
        /// <summary>
        /// The newest session of each account, and the user of every session issued.
        /// </summary>
        private static readonly Dictionary<string, string> accountSession = new Dictionary<string, string>();
        private static readonly Dictionary<string, JObject> sessionAccount = new Dictionary<string, JObject>();
        /// <summary>
        /// Engineer whose connection subscribed to each device's messages.
        /// </summary>
        private static readonly Dictionary<string, string> subscriber = new Dictionary<string, string>();
        private static MqttClient gateways;

        public static void Main(string[] args)
        {
            data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudData.json")));
            string[] broker = ((string)data["area"]["url"]).Split(':');
            gateways = new MqttClient(broker[0], int.Parse(broker[1]), false, null, null, MqttSslProtocols.None);
            gateways.MqttMsgPublishReceived += GatewayReceived;
            gateways.Connect("cloudstub-gateways", null, null);
            gateways.Subscribe(new[] { "iot/et/ips/device/+" }, new[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/");
            listener.Start();
            Console.WriteLine("CloudStub listening on " + listener.Prefixes.First());
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                Cookie cookie = context.Request.Cookies["sessionId"];
                string reply;
                lock (data)
                {
                    reply = Handle(context.Request.Url.AbsolutePath, cookie == null ? null : cookie.Value, body).ToString(Formatting.None);
                }
                Console.WriteLine(context.Request.Url.PathAndQuery + " " + body + " -> " + reply);
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static JObject Reply(int statusCode, JToken result)
        {
            return new JObject
            {
                ["statusCode"] = statusCode,
                ["success"] = statusCode == 200 ? "true" : "false",
                ["message"] = statusCode == 200 ? "request is success" : "error " + statusCode,
                ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["result"] = result
            };
        }

        private static JObject Handle(string path, string session, string body)
        {
            JToken request = body.Length == 0 ? new JObject() : JToken.Parse(body);
            switch (path)
            {
                case "/company/getIdByName":
                    JToken company = data["companies"].FirstOrDefault(c => (string)c["companyName"] == (string)request["companyName"]);
                    return company == null ? Reply(404, 0) : Reply(200, company["companyId"]);
                case "/company/search":
                    string text = ((string)request["companyName"] ?? string.Empty).ToLowerInvariant();
                    return Reply(200, new JArray(data["companies"].Where(c => ((string)c["companyName"]).ToLowerInvariant().Contains(text))));
                case "/user/loginByAccount":
                    return Login((string)request["account"], (string)request["password"]);
            }

            // Every other request needs the newest session of its account.
            JObject account;
            if (session == null || !sessionAccount.TryGetValue(session, out account))
                return Reply(401, null);
            if (accountSession[(string)account["account"]] != session)
                return Reply(3001, null);
            JToken engineer = data["engineers"].First(e => (int)e["userId"] == (int)account["userId"]);
            string engineerId = (string)engineer["engineerId"];
            string deviceId = request.Type == JTokenType.Object ? (string)request["deviceId"] : null;

            switch (path)
            {
                case "/engineer/queryByUserId":
                    return Reply(200, new JObject
                    {
                        ["userId"] = (string)engineer["userId"],
                        ["engineerId"] = engineerId,
                        ["companyId"] = engineer["companyId"],
                        ["companyName"] = data["companies"].First(c => (int)c["companyId"] == (int)engineer["companyId"])["companyName"],
                        ["roleId"] = engineer["roleId"],
                        ["isLogin"] = 1
                    });
                case "/engineer/projects":
                    return Reply(200, new JArray(data["projects"].Where(p => (string)p["engineerId"] == (string)request["engineerId"])));
                case "/device/page":
                    return DevicePage(request);
                case "/device/state":
                    return Reply(200, new JArray(request.Select(id => Record(Device((string)id), engineerId)).Where(r => r != null)));
                case "/device/occupied":
                    string holder;
                    return Reply(200, subscriber.TryGetValue(deviceId, out holder) && holder != engineerId);
                case "/device/availableArea":
                    return Reply(200, data["area"]);
                case "/device/subscribe":
                    subscriber[deviceId] = engineerId;
                    return Reply(200, true);
                case "/device/disable":
                    subscriber.Remove(deviceId);
                    return Reply(200, true);
                case "/device/tempAuCode":
                    return BindByCode((string)request["tempAuCode"], engineerId);
            }
            return Reply(404, null);
        }

        /// <summary>
        /// A session id and the user id; signing in again makes the older session answer 3001.
        /// </summary>
        private static JObject Login(string accountName, string password)
        {
            JObject account = (JObject)data["accounts"].FirstOrDefault(a => (string)a["account"] == accountName);
            if (account == null)
                return Reply(1012001002, null);
            if ((string)account["password"] != password)
                return Reply(1012001001, null);
            string session = Guid.NewGuid().ToString("N");
            accountSession[accountName] = session;
            sessionAccount[session] = account;
            return Reply(200, new JObject { ["sessionId"] = session, ["userId"] = account["userId"] });
        }

        /// <summary>
        /// The page of the devices bound to the engineer, filtered by project and by a text in the
        /// device's id, name or project name.
        /// </summary>
        private static JObject DevicePage(JToken request)
        {
            string engineerId = (string)request["engineerId"];
            int pageIndex = Math.Max(1, (int?)request["pageIndex"] ?? 1);
            int pageSize = Math.Max(1, (int?)request["pageSize"] ?? 10);
            int? projectId = (int?)request["projectId"];
            string info = (string)request["info"] ?? string.Empty;
            List<JObject> records = data["devices"]
                .Where(d => d["binding"].Type == JTokenType.Object && (string)d["binding"]["engineerId"] == engineerId)
                .Where(d => projectId == null || (int)d["projectId"] == projectId)
                .Select(d => Record(d, engineerId))
                .Where(r => ((string)r["deviceId"] + (string)r["deviceName"] + (string)r["projectName"]).Contains(info))
                .ToList();
            return Reply(200, new JObject
            {
                ["current"] = pageIndex,
                ["pages"] = (records.Count + pageSize - 1) / pageSize,
                ["total"] = records.Count,
                ["size"] = pageSize,
                ["records"] = new JArray(records.Skip((pageIndex - 1) * pageSize).Take(pageSize))
            });
        }

        /// <summary>
        /// Binds the device of a temporary authorization code to the engineer; 500 for an unknown
        /// code.
        /// </summary>
        private static JObject BindByCode(string code, string engineerId)
        {
            JToken auCode = data["tempAuCodes"].FirstOrDefault(c => (string)c["code"] == code);
            if (auCode == null)
                return Reply(500, null);
            JToken device = Device((string)auCode["deviceId"]);
            device["binding"] = new JObject
            {
                ["engineerId"] = engineerId,
                ["bindType"] = 1,
                ["startTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                ["endTime"] = DateTime.Now.AddDays(7).ToString("yyyy-MM-dd HH:mm:ss")
            };
            JObject record = Record(device, engineerId);
            return Reply(200, new JObject
            {
                ["company"] = record["company"],
                ["deviceId"] = device["deviceId"],
                ["deviceName"] = device["deviceName"],
                ["mac"] = device["mac"],
                ["online"] = device["online"],
                ["project"] = device["projectId"].ToString(),
                ["projectName"] = record["projectName"],
                ["tunnelStatus"] = device["tunnelStatus"],
                ["type"] = 1
            });
        }

        private static JToken Device(string deviceId)
        {
            return data["devices"].FirstOrDefault(d => (string)d["deviceId"] == deviceId);
        }

        /// <summary>
        /// The device as a list record; bindStatus 1 while it is bound to the engineer.
        /// </summary>
        private static JObject Record(JToken device, string engineerId)
        {
            if (device == null)
                return null;
            JToken binding = device["binding"];
            bool bound = binding.Type == JTokenType.Object && (string)binding["engineerId"] == engineerId;
            return new JObject
            {
                ["company"] = data["companies"].First(c => (int)c["companyId"] == (int)device["companyId"])["companyName"],
                ["deviceId"] = device["deviceId"],
                ["deviceName"] = device["deviceName"],
                ["online"] = device["online"],
                ["projectName"] = data["projects"].First(p => (int)p["projectId"] == (int)device["projectId"])["projectName"],
                ["tunnelStatus"] = device["tunnelStatus"],
                ["bindStatus"] = bound ? 1 : 0,
                ["bindType"] = bound ? binding["bindType"] : 0,
                ["startTime"] = bound ? binding["startTime"] : null,
                ["endTime"] = bound ? binding["endTime"] : null
            };
        }

        /// <summary>
        /// Plays the online gateway the message is addressed to: a state request (type 3, Req 1)
        /// goes back as Response (3) to the PC.
        /// </summary>
        private static void GatewayReceived(object sender, MqttMsgPublishEventArgs e)
        {
            try
            {
                string deviceId = e.Topic.Substring("iot/et/ips/device/".Length);
                JObject message = JObject.Parse(Encoding.UTF8.GetString(e.Message));
                string payload = (string)message["payload"];
                byte[] frame = Convert.FromBase64String(payload.Substring(1, payload.Length - 2));
                JToken device;
                lock (data)
                {
                    device = Device(deviceId);
                }
                Console.WriteLine("gateway " + deviceId + " <- " + BitConverter.ToString(frame));
                if (device == null || (int)device["online"] != 1 || frame.Length < 2 || frame[0] != 0x03 || frame[1] != 0x01)
                    return;
                frame[1] = 0x03;
                message["payload"] = "*" + Convert.ToBase64String(frame) + "#";
                gateways.Publish("iot/et/ips/pc/" + deviceId, Encoding.UTF8.GetBytes(message.ToString(Formatting.None)), MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("gateway message not understood: " + ex.Message);
            }
        }
    }
}
