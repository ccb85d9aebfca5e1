/*
 * Reads the program's strings from Lang.resx (Chinese, the neutral culture) and Lang.en-US.resx in
 * the current UI culture, which LanguageHelper sets.
 */
using System.Resources;

namespace ResxEdit
{
    public static class Lang
    {
        private static ResourceManager mResourceManager;

        /// <summary>
        /// 初始化资源
        /// </summary>
        public static void Init()
        {
            mResourceManager = new ResourceManager("KNXNetIPDeviceManager.ResxEdit.Lang", typeof(Lang).Assembly);
        }

        /// <summary>
        /// The string of the key in the current UI culture, or the key itself when there is none.
        /// </summary>
        public static string ReadResxBystrKey(string strKey)
        {
            if (mResourceManager == null)
            {
                Init();
            }
            return mResourceManager.GetString(strKey) ?? strKey;
        }
    }
}
