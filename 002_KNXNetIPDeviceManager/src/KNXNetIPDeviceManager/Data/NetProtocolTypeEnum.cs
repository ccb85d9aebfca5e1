/*
 * Host protocol codes of KNXnet/IP, as an HPAI and the device's network frames carry them.
 */
namespace KNXNetIPDeviceManager.Data
{
    public enum NetProtocolTypeEnum
    {
        UDP = 0x01,
        TCP = 0x02
    }
}
