using System;
using System.Linq;
using Cmedia;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.AudioUtility;
using static Cmedia.XearSDK;

namespace ElmeZa.UI.EffectControls.RecordingEffect
{
    /// <summary>
    /// The recording effect runs one of three modes; its name is what LastMode holds.
    /// </summary>
    public enum RecordingEffectMode
    {
        None,
        Compressor,
        LDR,
        AINR,
    }

    /// <summary>
    /// Switches the recording effect of one capture endpoint between its modes.
    /// </summary>
    public class RecordingEffectHandler
    {
        private readonly Guid _audEndptUID;

        /// <summary>
        /// Each mode but None, with the effect category that runs it.
        /// </summary>
        private static readonly (RecordingEffectMode mode, CmLicenseCategory category)[] modeCategories =
        {
            (RecordingEffectMode.Compressor, CmLicenseCategory.CLC_Compressor),
            (RecordingEffectMode.LDR, CmLicenseCategory.CLC_LDR),
            (RecordingEffectMode.AINR, CmLicenseCategory.CLC_AINoiseReduction),
        };

        public RecordingEffectHandler(Guid audEndptUID)
        {
            _audEndptUID = audEndptUID;
        }

        /// <summary>
        /// True when any mode's effect is on.
        /// </summary>
        public bool IsEnabled()
        {
            return modeCategories.Any(modeCategory => AudioEffectUtility.IsEffectOn(_audEndptUID, modeCategory.category));
        }

        /// <summary>
        /// Turns the mode's effect on and the others off; None turns all off. A mode other than None is
        /// kept as LastMode, which the recording switch restores.
        /// </summary>
        public void SetMode(RecordingEffectMode mode)
        {
            foreach (var modeCategory in modeCategories)
            {
                XearSDK.SetProperty(_audEndptUID, AudioEffectUtility.GetPropertyName(modeCategory.category), modeCategory.mode == mode ? 1 : 0, out _);
            }

            if (mode != RecordingEffectMode.None)
            {
                DriverInstance.getInstance().iniRecordingEffect.WriteString("LastMode", mode.ToString(), "Settings");
            }
        }
    }
}
