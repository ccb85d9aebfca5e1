/*
 * Holds one byte array as a struct value.
 */
namespace KNXNetIPDeviceManager.PDriver
{
    struct IAPDatas
    {
        public byte[] nData;
    }
}
