/*
 * Checks two start-up outcomes: extest2, given an address where it cannot open a session, exits
 * with code 4 and prints something, and MSOLcsharp, given an unknown command, prints only "$".
 */
using System.Collections.Generic;
using Xunit;

namespace AuditTests
{
    public class StartTests
    {
        [Fact]
        public void Extest2ReportsASessionThatCannotBeOpenedWithExitCode4()
        {
            var (exitCode, output) = Programs.Run("001_extest2/src", "extest2", new Dictionary<string, string>(), "127.0.0.1:1");

            Assert.Equal(4, exitCode);
            Assert.NotEmpty(output);
        }

        [Fact]
        public void MsolWithAnUnknownCommandPrintsTheBareReport()
        {
            Assert.Equal("$", Programs.Msol(Programs.MsolSettings, "getnothing", "user", "password"));
        }
    }
}
