using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace AuditTests
{
    /// <summary>Starts stubs/CloudStandIn on a free loopback port, with its own Google data store folder.</summary>
    public class CloudStandIn : IDisposable
    {
        readonly Process process;
        readonly string dataHome = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// A copy, so the entries set in the constructor leave the shared Programs.MsolSettings
        /// unchanged.
        /// </summary>
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>(Programs.MsolSettings);

        public CloudStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Settings["XDG_DATA_HOME"] = dataHome;
            Settings["AWS_ENDPOINT_URL"] = "http://127.0.0.1:" + port;
            // The Google root ends in a slash because request paths such as
            // admin/directory/v1/customers/{customerKey} are joined to it without a leading one.
            Settings["GOOGLE_APIS_BASE_URI"] = "http://127.0.0.1:" + port + "/";
            process = Programs.Start("stubs/CloudStandIn", "CloudStandIn", Settings, port.ToString());
            // It prints one line once the token is stored and it listens.
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            process.Kill(true);
            process.Dispose();
            Directory.Delete(dataHome, true);
        }
    }

    /// <summary>getsku_a and getsku_g against the stand-in, through the replacement clients.</summary>
    public class CloudTests : IClassFixture<CloudStandIn>
    {
        readonly CloudStandIn standIn;

        public CloudTests(CloudStandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>The stand-in answers two configurations a page, so the Windows Server block comes from the second.</summary>
        [Fact]
        public void GetskuAWritesABlockPerValueOfAnEqualsFilterWithAnAllowedName()
        {
            // The same configuration lines follow each of the two SQL Server product names, one
            // block per value of its filter.
            string sqlBlock = "FilterName:Application Name\r\nConfigurationName:SQL Server Enterprise\r\nResourceType:SSM_MANAGED\r\nActiveUnits:96\r\nConsumedUnits:40\r\n";
            Assert.Equal(
                "$AWS:1\r\n" +
                "SkuPartNumber:Microsoft SQL Server Enterprise\r\n" + sqlBlock +
                "SkuPartNumber:Microsoft SQL Server Standard\r\n" + sqlBlock +
                "SkuPartNumber:Microsoft Windows Server 2022 Datacenter\r\nFilterName:Platform Name\r\nConfigurationName:Windows Server\r\nResourceType:SSM_MANAGED\r\nActiveUnits:20\r\nConsumedUnits:7\r\n",
                Programs.Msol(standIn.Settings, "getsku_a", "AKIAAUDITEXAMPLE0001", "secret"));
        }

        [Fact]
        public void GetskuAWithAnUnknownAccessKeyReportsTheServiceError()
        {
            Assert.Equal("$$The security token included in the request is invalid.", Programs.Msol(standIn.Settings, "getsku_a", "AKIAUNKNOWN000000000", "secret"));
        }

        /// <summary>Found through "my_customer"; Google-Apps' third assignment (1010020028) comes on a second page.</summary>
        [Fact]
        public void GetskuGTalliesEachSkuAcrossTheProducts()
        {
            Assert.Equal(
                "$Google:1\r\n" +
                "SkuPartNumber:1010020020\r\nActiveUnits:3\r\nConsumedUnits:3\r\n" +
                "SkuPartNumber:1010020028\r\nActiveUnits:1\r\nConsumedUnits:1\r\n" +
                "SkuPartNumber:Google-Vault\r\nActiveUnits:1\r\nConsumedUnits:1\r\n",
                Programs.Msol(standIn.Settings, "getsku_g"));
        }
    }
}
