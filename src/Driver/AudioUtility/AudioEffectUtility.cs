using static Cmedia.XearSDK;

namespace ElmeZa.UI.Driver.AudioUtility
{
    public static class AudioEffectUtility
    {
        /// <summary>
        /// The SDK property of an effect category is its name after "CLC_", for example
        /// CLC_VirtualSurround gives "VirtualSurround".
        /// </summary>
        public static string GetPropertyName(CmLicenseCategory category)
        {
            return category.ToString().Substring("CLC_".Length);
        }
    }
}
