/*
 * Drives the microphone's recording-effect handler, checking that the three effects are mutually
 * exclusive and that the last real mode is persisted.
 */
using ElmeZa.UI.Driver;
using ElmeZa.UI.EffectControls.RecordingEffect;
using Xunit;
using static ElmeZa.UI.Tests.TestSetup;

namespace ElmeZa.UI.Tests
{
    public class RecordingEffectHandlerTests
    {
        [Fact]
        public void SetMode_TurnsOneModeOnAndKeepsItAsLastMode_NoneTurnsAllOff()
        {
            RecordingEffectHandler handler = new RecordingEffectHandler(Microphone);

            // Choosing LDR switches on only LDR and leaves Compressor and AINoiseReduction off.
            handler.SetMode(RecordingEffectMode.LDR);
            Assert.Equal(new[] { 0, 1, 0 }, new[] { Get(Microphone, "Compressor"), Get(Microphone, "LDR"), Get(Microphone, "AINoiseReduction") });
            Assert.True(handler.IsEnabled());

            // None switches all three off but does not overwrite LastMode, which stays LDR in the
            // driver's recording-effect INI file.
            handler.SetMode(RecordingEffectMode.None);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { Get(Microphone, "Compressor"), Get(Microphone, "LDR"), Get(Microphone, "AINoiseReduction") });
            Assert.False(handler.IsEnabled());
            Assert.Equal("LDR", DriverInstance.getInstance().iniRecordingEffect.ReadString("LastMode", "", "Settings"));
        }
    }
}
