using static Cmedia.XearSDK;

namespace ElmeZa.UI.UserControls
{
    /// <summary>
    /// The AI Magic Voice switch of a microphone's effect panel.
    /// </summary>
    public class MV2SwitchControl : EffectSwitchControl
    {
        public MV2SwitchControl()
        {
            licenseCategoryObj = CmLicenseCategory.CLC_AIMagicVoice;
        }
    }
}
