/*
 * Runs MSOLcsharp's getsku, getusers and getall commands with MsolSettings and compares what the
 * program prints. A successful report is "$" followed by CRLF-ended lines, and a failure puts the
 * error message after "$$". With a fifth argument, the report goes to a named pipe whose name is a
 * fixed prefix plus that suffix, and nothing is printed.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Xunit;

namespace AuditTests
{
    /// <summary>getsku, getusers and getall through the PowerShell engine and the MSOnline stand-in.</summary>
    public class MsolTests
    {
        const string Admin = "admin@example.onmicrosoft.com";
        const string Password = "Audit-2026";

        const string SkuLines =
            "SkuPartNumber:ENTERPRISEPACK\r\nActiveUnits:25\r\nConsumedUnits:3\r\n" +
            "SkuPartNumber:EMS\r\nActiveUnits:10\r\nConsumedUnits:1\r\n";

        /// <summary>
        /// Carl holds no licence, so his Licenses line is empty.
        /// </summary>
        const string UserLines =
            "UserPrincipalName:anna@example.onmicrosoft.com\r\nLicenses:example:ENTERPRISEPACK,example:EMS\r\n" +
            "UserPrincipalName:ben@example.onmicrosoft.com\r\nLicenses:example:ENTERPRISEPACK\r\n" +
            "UserPrincipalName:carl@example.onmicrosoft.com\r\nLicenses:\r\n";

        [Fact]
        public void GetskuListsTheSkus()
        {
            Assert.Equal("$" + SkuLines, Programs.Msol(Programs.MsolSettings, "getsku", Admin, Password));
        }

        [Fact]
        public void GetusersListsEveryLicenceOfEachUser()
        {
            // The command is given as GetUsers here, so the test expects its name to match
            // regardless of case.
            Assert.Equal("$" + UserLines, Programs.Msol(Programs.MsolSettings, "GetUsers", Admin, Password));
        }

        [Fact]
        public void GetallListsTheSkusThenTheUsersInOneSession()
        {
            Assert.Equal("$" + SkuLines + UserLines, Programs.Msol(Programs.MsolSettings, "getall", Admin, Password));
        }

        [Fact]
        public void AWrongPasswordEndsTheReportWithTheAuthenticationError()
        {
            Assert.Equal("$$Authentication Error: Bad username or password.", Programs.Msol(Programs.MsolSettings, "getall", Admin, "wrong"));
        }

        [Fact]
        public void WithoutCredentialsNoConnectionIsMadeAndTheCmdletsRefuse()
        {
            Assert.Equal("$$You must call the Connect-MsolService cmdlet before calling any other cmdlets.", Programs.Msol(Programs.MsolSettings, "getsku", "", ""));
        }

        [Fact]
        public async Task WithAPipeSuffixTheReportGoesWholeToThePipe()
        {
            string suffix = Guid.NewGuid().ToString("N");
            using var server = new NamedPipeServerStream("AuditPro_FromAuditSrv_Pipe_" + suffix);
            // The server waits on another task because Msol blocks until the program has ended,
            // and the program must connect while it runs.
            Task<string> received = Task.Run(async () =>
            {
                await server.WaitForConnectionAsync();
                return await new StreamReader(server).ReadToEndAsync();
            });

            string printed = Programs.Msol(Programs.MsolSettings, "getsku", Admin, Password, suffix);

            Assert.Equal("", printed);
            // The pipe receives the report plus a trailing newline, which the printed reports in
            // the other tests do not have.
            Assert.Equal("$" + SkuLines + Environment.NewLine, await received);
        }
    }
}
