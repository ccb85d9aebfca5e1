/*
 * The program's cloud calls, LoginService and EngineerService, against stubs/CloudStub at the
 * address App.config names, and a heartbeat through the broker to the gateway it plays.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using KNXNetIPDeviceManager;
using KNXNetIPDeviceManager.Model;
using KNXnetIPLittleHelper.Command;
using KNXnetIPLittleHelper.DTO;
using KNXnetIPLittleHelper.Service;
using Newtonsoft.Json;
using ResxEdit;
using Xunit;

namespace KNXnetIPLittleHelper.Tests
{
    /// <summary>
    /// The tests share the static Header.cookie. SignIn sets it, and a test can also overwrite it
    /// by hand (see the 3001 test), so whichever session was stored last is the one the following
    /// service calls run under.
    /// </summary>
    public class CloudServiceTests
    {
        /// <summary>
        /// Turns a JSON reply string into the requested model with Json.NET; each test reads the
        /// reply into whichever response model matches the call.
        /// </summary>
        private static T Read<T>(string reply)
        {
            return JsonConvert.DeserializeObject<T>(reply);
        }

        /// <summary>
        /// Signs in as LoginFrm does and keeps the session in Header.
        /// </summary>
        private static string SignIn(string company = "Example Electric", string account = "admin")
        {
            string error;
            // The company id comes from an exact-name lookup. The login account is that id joined
            // to the account name, so 1024 and "admin" give "1024admin", the same account the
            // wrong-password check uses.
            CompanyRespModel companyId = Read<CompanyRespModel>(new EngineerService().GetCompanyIdByName(company, out error));
            string reply = new LoginService().LoginByAccount(Header.Url_relative_loginByAccount, companyId.result + account, "secret", out error);
            // The error must be null before the session id is read from the reply.
            Assert.Null(error);
            Header.cookie = Read<LoginRespModel>(reply).result.sessionId;
            return Header.cookie;
        }

        [Fact]
        public void Sign_in_gives_the_engineer_record_and_a_wrong_password_its_error_text()
        {
            string error;
            // The full name "Example Electric" resolves to 1024, while the partial name "Example"
            // comes back with status 404, so this lookup needs the whole name.
            Assert.Equal(1024, Read<CompanyRespModel>(new EngineerService().GetCompanyIdByName("Example Electric", out error)).result);
            Assert.Equal(404, Read<CompanyRespModel>(new EngineerService().GetCompanyIdByName("Example", out error)).statusCode);

            string session = SignIn();
            // User id "7" with the new session gives engineer 57 in company 1024; the other tests
            // pass these numbers (57, 1024, 7) to the project and device calls.
            QueryEngineerRespModel engineer = Read<QueryEngineerRespModel>(new EngineerService().QueryEngineerByUserId("7", session, out error));
            Assert.Equal(200, engineer.statusCode);
            Assert.Equal("57", engineer.result.engineerId);
            Assert.Equal(1024, engineer.result.companyId);

            // A wrong password still returns a reply body, and the localized text for code
            // 1012001001 comes back through the error out parameter.
            Assert.NotNull(new LoginService().LoginByAccount(Header.Url_relative_loginByAccount, "1024admin", "wrong", out error));
            Assert.Equal(Lang.ReadResxBystrKey("messageResp1012001001"), error);
        }

        [Fact]
        public void Company_search_gives_the_names_containing_the_text()
        {
            string error;
            // The lower-case text "automation" finds "Example Automation", so the search matches
            // part of the name regardless of case.
            var found = Read<TRespModel<List<SearchCompanyRespModel>>>(new EngineerService().SearchCompanyByCompanyName("automation", out error));
            Assert.Equal(new[] { "Example Automation" }, found.result.Select(c => c.companyName));
        }

        [Fact]
        public void Projects_device_page_filters_and_device_states()
        {
            SignIn();
            string error;
            EngineerRespModel projects = Read<EngineerRespModel>(new EngineerService().GetProjectList(57, 1024, 7, out error));
            Assert.Equal(new[] { "Office", "Hotel" }, projects.result.Select(p => p.projectName));

            // Two office devices with pageSize 1 give total 2 and pages 2, and page 1 holds only
            // office-gw-1.
            var byProject = Read<EngineerDeviceListRespModel>(new EngineerService().GetDeviceList(1024, 7, new EngineerDeviceListParam { engineerId = 57, pageIndex = 1, pageSize = 1, projectId = 1, info = "" }));
            Assert.Equal(2, byProject.result.total);
            Assert.Equal(2, byProject.result.pages);
            Assert.Equal("office-gw-1", byProject.result.records.Single().deviceId);

            // Without a projectId, the free text in info alone narrows the list to the one hotel
            // gateway.
            var byText = Read<EngineerDeviceListRespModel>(new EngineerService().GetDeviceList(1024, 7, new EngineerDeviceListParam { engineerId = 57, pageIndex = 1, pageSize = 10, info = "Hotel gateway" }));
            Assert.Equal("hotel-gw-1", byText.result.records.Single().deviceId);

            // The states come back in the order the ids were asked for: office-gw-1 online (1),
            // office-gw-2 offline (0), and both bound.
            var states = Read<TRespModel<List<EngineerDeviceListRespModel.RecordsInfo>>>(new EngineerService().QueryDeviceState(1024, 7, new List<string> { "office-gw-1", "office-gw-2" }, out error));
            Assert.Null(error);
            Assert.Equal(new[] { 1, 0 }, states.result.Select(s => s.online));
            Assert.All(states.result, s => Assert.Equal(1, s.bindStatus));
        }

        [Fact]
        public void A_second_sign_in_makes_the_first_session_answer_3001()
        {
            // The second sign-in makes the first session stale; putting it back into Header.cookie
            // makes the next calls run with it.
            string first = SignIn();
            SignIn();
            Header.cookie = first;
            string error;
            string reply = new EngineerService().QueryDeviceState(1024, 7, new List<string> { "office-gw-1" }, out error);
            Assert.Equal(3001, Read<TRespModel<object>>(reply).statusCode);
            Assert.Equal(Lang.ReadResxBystrKey("messageResp3001"), error);
            // ConnectDevice reads the occupied reply as a bool only when error is empty.
            reply = new EngineerService().CheckDeviceIsOccupied(1024, 7, "office-gw-1", out error);
            // The occupied check answers 3001 and also fills error, which is the case
            // ConnectDevice relies on to skip reading the reply as a bool.
            Assert.Equal(3001, Read<TRespModel<object>>(reply).statusCode);
            Assert.Equal(Lang.ReadResxBystrKey("messageResp3001"), error);
        }

        [Fact]
        public void A_temporary_code_binds_its_device_and_an_unknown_one_answers_500()
        {
            SignIn();
            string error;
            // An unknown temporary code answers status 500 instead of a device.
            Assert.Equal(500, Read<QueryTempAuCodeRespModel>(new EngineerService().GetDeviceByTempAuCode(1024, 7, "TEMP-0000", out error)).statusCode);

            QueryTempAuCodeRespModel added = Read<QueryTempAuCodeRespModel>(new EngineerService().GetDeviceByTempAuCode(1024, 7, "TEMP-4711", out error));
            Assert.Equal(200, added.statusCode);
            Assert.Equal("hotel-gw-2", added.result.deviceId);
            // After the code is used, searching "lobby" finds a single record with bindType 1.
            var page = Read<EngineerDeviceListRespModel>(new EngineerService().GetDeviceList(1024, 7, new EngineerDeviceListParam { engineerId = 57, pageIndex = 1, pageSize = 10, info = "lobby" }));
            Assert.Equal(1, page.result.records.Single().bindType);
        }

        [Fact]
        public void Area_subscription_and_occupation_by_another_engineer()
        {
            SignIn();
            string error;
            AvailableAreaRespModel area = Read<TRespModel<AvailableAreaRespModel>>(new EngineerService().GetAvailableArea(1024, 7, "hotel-gw-1", out error)).result;
            Assert.Equal("127.0.0.1:1883", area.url);
            Assert.Equal(0, area.sslStatus);
            // Subscribing as engineer 57 marks hotel-gw-1 as occupied for other engineers.
            Assert.True(Read<TRespModel<bool>>(new EngineerService().SubscribeDeviceMessage(1024, 7, "hotel-gw-1", out error)).result);
            Assert.Null(error);

            // An engineer of another company (2048, user 8) sees the device occupied, and the
            // subscribing engineer, signed in again, does not.
            SignIn("Example Automation", "other");
            Assert.True(Read<TRespModel<bool>>(new EngineerService().CheckDeviceIsOccupied(2048, 8, "hotel-gw-1", out error)).result);
            SignIn();
            Assert.False(Read<TRespModel<bool>>(new EngineerService().CheckDeviceIsOccupied(1024, 7, "hotel-gw-1", out error)).result);
            // Releases the subscription taken above; the call must report no error.
            new EngineerService().DisableDeviceMessage(1024, 7, "hotel-gw-1", out error);
            Assert.Null(error);
        }

        [Fact]
        public void Heartbeat_comes_back_from_the_gateway_as_a_response()
        {
            ServerConfig broker = new ServerConfig { serverUrl = "127.0.0.1", serverPort = "1883", user = "", password = "" };
            MqBase mq = MqFactory.CreatInstance("office-gw-1", broker);
            BlockingCollection<byte[]> frames = new BlockingCollection<byte[]>();
            // Each message from the broker is decoded as UTF-8 JSON, unwrapped by DeserializeMsg
            // for office-gw-1, and stripped of its *base64# wrapping by ParsingMessage. The raw
            // frame goes into the collection, and the handler returns 0.
            mq.OnQueuesDataIn += data =>
            {
                string devUid;
                frames.Add(CommandHelper.ParsingMessage(new WrapMQMsgService().DeserializeMsg(Encoding.UTF8.GetString(data), "office-gw-1", out devUid)));
                return 0;
            };
            try
            {
                // The request ping is the wrapped frame "03 01" followed by six zero bytes, put
                // into a JSON message for device office-gw-1 from engineer 57.
                byte[] ping = new CommandHelper().PingDataDeal(Frame03StateMessageEnum.Req).SendData;
                mq.SendBytesData(Encoding.UTF8.GetBytes(new WrapMQMsgService().MakeMsgReturnJson(ping, "office-gw-1", "57")));
                byte[] frame;
                // The test waits up to 5 s for the stub gateway's answer, then compares its
                // unwrapped bytes with a Response-type ping.
                Assert.True(frames.TryTake(out frame, 5000));
                Assert.Equal(new CommandHelper().PingDataDeal(Frame03StateMessageEnum.Response).Data, frame);
            }
            finally
            {
                // Disposing in finally closes the broker connection even when an assertion fails.
                mq.Dispose();
            }
        }
    }
}
