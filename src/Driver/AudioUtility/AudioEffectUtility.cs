using System;
using Cmedia;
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

        /// <summary>
        /// True when the endpoint's property of the category reads 1.
        /// </summary>
        public static bool IsEffectOn(Guid audEndptUID, CmLicenseCategory category)
        {
            return XearSDK.GetProperty(audEndptUID, GetPropertyName(category), out int value, out _) && value == 1;
        }
    }
}
