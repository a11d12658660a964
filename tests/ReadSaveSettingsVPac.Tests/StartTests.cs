/*
 * Parses start command lines through ReadCmdLineString into CommandLine and checks the settings
 * that result.
 */
using System;
using Xunit;

namespace ReadSaveSettingsVPac.Tests
{
    public class StartTests
    {
        private static CommandLine Read(string line)
        {
            uint err = 0;
            return new CommandLine(EXO.EXOintp.Create.ReadCmdLineString(line, 0u, ref err, "", null));
        }

        [Fact]
        public void StartArgumentsFillTheSettings()
        {
            // Keys match regardless of case, and the quotes around Path are dropped. UNKNOWN is
            // ignored, and the DPAC value keeps its commas and brackets.
            var commandLine = Read("\"C:\\Program Files\\ReadSaveSettingsVPac.exe\" pla=3 Ela=7 PORT=2 Path=\"C:\\My Projects\\P1\" CNAME=C1 UNKNOWN=x DPAC=settings.dpe(X),writesettind(10,5)");

            Assert.Equal(3, commandLine.Pla);
            Assert.Equal(7, commandLine.Ela);
            Assert.Equal(2u, commandLine.Port);
            Assert.Equal("C:\\My Projects\\P1", commandLine.Path);
            Assert.Equal("C1", commandLine.CName);
            Assert.Equal("settings.dpe(X),writesettind(10,5)", commandLine.Dpac);
        }

        [Fact]
        public void AnAddressOutOfRangeThrows()
        {
            // A PLA of 300 does not fit the field, so reading it throws instead of wrapping.
            Assert.Throws<OverflowException>(() => Read("ReadSaveSettingsVPac.exe PLA=300"));
        }
    }
}
