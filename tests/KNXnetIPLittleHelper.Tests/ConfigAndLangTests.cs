/*
 * The server configuration file as FrmDevice reads it, and the strings in each language.
 */
using System.Globalization;
using System.Threading;
using KNXNetIPDeviceManager;
using ResxEdit;
using Xunit;

namespace KNXnetIPLittleHelper.Tests
{
    /// <summary>
    /// Both tests read files shipped beside the test assembly; the language test also changes this
    /// thread's UI culture and puts it back.
    /// </summary>
    public class ConfigAndLangTests
    {
        [Fact]
        public void User_CONFIG_reads_the_shipped_file_and_fails_on_a_missing_one()
        {
            User_CONFIG config = new User_CONFIG();
            Assert.True(config.Json_ReadConfig());
            Assert.True(config.serverReadConfig());
            Assert.Equal("127.0.0.1", config.mServerConfig.serverUrl);
            Assert.Equal("1883", config.mServerConfig.serverPort);
            Assert.Equal("", config.mServerConfig.password);

            // A missing path makes both readers return false rather than throw.
            User_CONFIG missing = new User_CONFIG { mConfigPath = "no-such-config.json" };
            Assert.False(missing.Json_ReadConfig());
            Assert.False(missing.serverReadConfig());
        }

        [Fact]
        public void Lang_reads_the_current_ui_culture_and_gives_back_an_unknown_key()
        {
            // The culture is saved here and restored in finally, so later tests on this thread
            // keep their own culture.
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Lang.Init();
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                // The lookup follows the culture at call time, so switching culture after Init
                // changes the text that comes back.
                Assert.Equal("提示", Lang.ReadResxBystrKey("lblPrompt"));
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                Assert.Equal("Prompt", Lang.ReadResxBystrKey("lblPrompt"));
                Assert.Equal("Wrong password", Lang.ReadResxBystrKey("messageResp1012001001"));
                // A key that has no entry comes back unchanged.
                Assert.Equal("noSuchKey", Lang.ReadResxBystrKey("noSuchKey"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = before;
            }
        }
    }
}
