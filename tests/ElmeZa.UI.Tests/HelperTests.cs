/*
 * Covers three helpers: INI reads and writes that persist to a file, log filtering by level, and
 * making a safe identifier for the single-instance helper.
 */
using System;
using System.IO;
using ElmeZa.UI.Helpers;
using Xunit;

namespace ElmeZa.UI.Tests
{
    public class HelperTests
    {
        [Fact]
        public void IniFileHelper_GivesTheDefaultForAMissingKeyAndReadsBackAWrittenValue()
        {
            // A new temporary subdirectory means the INI file does not exist yet, so the first
            // read must fall back to the default.
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "test.ini");
            IniFileHelper ini = new IniFileHelper(path);
            Assert.Equal("none", ini.ReadString("LastMode", "none", "Settings"));

            ini.WriteString("LastMode", "LDR", "Settings");
            ini.WriteString("Other", "1", "More");
            ini.WriteString("Second", "2", "Settings");
            // LastMode is written a second time; the last write is the one expected back.
            ini.WriteString("LastMode", "AINR", "Settings");

            // A second helper on the same path shows the values persisted to the file. The same
            // key in another section is kept apart from this one.
            IniFileHelper reread = new IniFileHelper(path);
            Assert.Equal("AINR", reread.ReadString("LastMode", "none", "Settings"));
            Assert.Equal("2", reread.ReadString("Second", "none", "Settings"));
            Assert.Equal("none", reread.ReadString("LastMode", "none", "More"));
        }

        [Fact]
        public void LogHelper_WritesALineOnlyAtOrAboveTheCurrentLevel()
        {
            // Console.Out is captured in a StringWriter; the finally block restores it and the
            // Info level even when a call throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // At Info, a Debug message is below the threshold and is dropped.
                LogHelper.CurrentLevel = LogHelper.LogLevel.Info;
                LogHelper.Debug("dropped");
                LogHelper.CurrentLevel = LogHelper.LogLevel.Debug;
                LogHelper.Debug("written");
            }
            finally
            {
                LogHelper.CurrentLevel = LogHelper.LogLevel.Info;
                Console.SetOut(console);
            }

            Assert.DoesNotContain("dropped", output.ToString());
            Assert.Contains("written", output.ToString());
        }

        [Fact]
        public void CreateSafeId_ReplacesUnsafeCharactersAndFallsBackToTheAssemblyName()
        {
            SingleInstanceAppHelper helper = new SingleInstanceAppHelper("id", "SHOW", null);

            // Spaces, slashes, hyphens and periods each become an underscore.
            Assert.Equal("Acme_Co_Mixer_1_0", helper.CreateSafeId("Acme Co/Mixer-1.0"));
            // Empty input falls back to the assembly name, whose dots are replaced the same way:
            // ElmeZa.UI.Tests becomes ElmeZa_UI_Tests.
            Assert.Equal("ElmeZa_UI_Tests", helper.CreateSafeId(""));
        }
    }
}
