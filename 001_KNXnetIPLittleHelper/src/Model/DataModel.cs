/*
 * A frame built by CommandHelper: the raw bytes and their wrapped *base64# form.
 */
namespace KNXnetIPLittleHelper.Model
{
    public class DataModel
    {
        public byte[] Data { get; set; }
        public byte[] SendData { get; set; }
    }
}
