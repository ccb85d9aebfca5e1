/*
 * The status texts the services and FrmDevice look up by code.
 */
using System.ComponentModel;
using KNXnetIPLittleHelper.Enum;
using ManagerCenter.Data;
using Xunit;

namespace KNXnetIPLittleHelper.Tests
{
    public class EnumHelperTests
    {
        [Fact]
        public void EnumHelper_maps_each_RespTypeEnum_code_to_its_description_key()
        {
            var dic = EnumHelper<DescriptionAttribute>.GetDescriptionDictionary<RespTypeEnum>();
            Assert.Equal("messageResp3001", dic[3001]);
            Assert.Equal("messageRespN5001", dic[-5001]);
            Assert.Equal("messageResp1012001001", dic[1012001001]);
            Assert.Equal(System.Enum.GetValues(typeof(RespTypeEnum)).Length, dic.Count);
        }
    }
}
