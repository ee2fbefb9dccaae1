/*
 * Gathers licence data from one of three sources, picked by the first command-line argument, and
 * delivers it as one block of text. Main sends Microsoft requests to ExecutePowershellCommands,
 * which runs MSOnline cmdlets in a PowerShell runspace, Amazon requests to GetSkuAmazon and the
 * Google request to GetSkuGoogle. Every source returns text that starts with "$" and continues
 * with "Name:Value" lines ending in CRLF. Failures are reported inside that text as a further "$"
 * and a message rather than thrown. Main writes the result to a named pipe when a pipe name is
 * given, otherwise to the console.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Http;
using Google.Apis.Licensing.v1;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Amazon.LicenseManager;
using Amazon.LicenseManager.Model;
using Amazon.Runtime;

namespace MSOL.csharp
{
    class Program
    {

        /// <summary>
        /// Counts Google licence assignments per SKU across a fixed product list, using the
        /// signed-in admin's own customer ID. The result is "$Google:1" followed by one three-line
        /// block per SKU; any exception replaces the whole result with "$$" and the message.
        /// </summary>
        private static string GetSkuGoogle()
        {
            string strOut = "$";
            try
            {
                UserCredential credential;

                // Blocks on the interactive OAuth flow; the scopes cover licence listing plus
                // read-only directory access, which the customer lookup below needs.
                credential = GoogleWebAuthorizationBroker.AuthorizeAsync(new ClientSecrets
                {
                    ClientId = "YOUR_CLIENT_ID.apps.googleusercontent.com",
                    ClientSecret = "YOUR_CLIENT_SECRET"
                }, new[] { LicensingService.Scope.AppsLicensing, DirectoryService.Scope.AdminDirectoryCustomerReadonly, DirectoryService.Scope.AdminDirectoryUserReadonly }, "user", CancellationToken.None).Result;
                credential.GetAccessTokenForRequestAsync();

                // Create the Directory Service.
                var directoryService = new DirectoryService(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential,
                    ApplicationName = "Test Directory"
                });

                // The signed-in admin's own customer record ("my_customer") is fetched only to learn
                // the customer ID that ListForProduct needs to scope the licence query.
                var customer = directoryService.Customers.Get("my_customer").Execute();

                var licensingService = new LicensingService(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential,
                    ApplicationName = "Test Licensing",
                });

                var Products = new[] { "Google-Apps", "101031", "Google-Drive-storage", "Google-Vault", "101001", "101005", "101033" };
                Dictionary<string, int> AllLicenses = new Dictionary<string, int>();
                strOut += "Google:1" + "\r\n";
                for (int i = 0; i < Products.Length; i++)
                {
                    var licenseAssignmentResource = licensingService.LicenseAssignments;
                    var productAndSkuListRequest = licenseAssignmentResource.ListForProduct(Products[i], customer.Id);
                    // The assignments come a page at a time; each page's NextPageToken asks for the
                    // next, and the last page has none.
                    do
                    {
                        var productAndSkuList = productAndSkuListRequest.Execute();
                        // A product with no assignments comes back without items and is skipped, so it
                        // adds no SKU block.
                        if (productAndSkuList.Items != null)
                        {
                            foreach (var item in productAndSkuList.Items)
                            {
                                // Tallies assignments by SkuId across all products, so two items with
                                // SKU "X", even from different products, give X a count of 2.
                                if (AllLicenses.ContainsKey(item.SkuId))
                                {
                                    AllLicenses[item.SkuId]++;
                                }
                                else
                                {
                                    AllLicenses.Add(item.SkuId, 1);
                                }
                            }
                        }
                        productAndSkuListRequest.PageToken = productAndSkuList.NextPageToken;
                    }
                    while (productAndSkuListRequest.PageToken != null);
                }
                foreach (string key in AllLicenses.Keys)
                {
                    // Both unit fields carry the same assignment count, because the tally is the
                    // only number this path collects.
                    strOut += "SkuPartNumber:" + key + "\r\n";
                    strOut += "ActiveUnits:" + AllLicenses[key] + "\r\n";
                    strOut += "ConsumedUnits:" + AllLicenses[key] + "\r\n";
                }
            }
            catch (Exception ex)
            {
                strOut = "$$" + ex.Message;
            }
            return strOut;
        }

        /// <summary>
        /// Reports Amazon License Manager configurations using the given access key and secret. The
        /// result is "$AWS:1" followed by six-line blocks; any exception replaces it with "$$" and
        /// the message.
        /// </summary>
        private static string GetSkuAmazon(string sKey, string sSecret)
        {
            string strOut = "$";
            try
            {
                //get license configurations
                AmazonLicenseManagerClient client = new AmazonLicenseManagerClient(sKey, sSecret);
				ListLicenseConfigurationsRequest requestLicenseConfigurations = new ListLicenseConfigurationsRequest();
				ListLicenseConfigurationsResponse responseLicenseConfigurations;
				strOut += "AWS:1" + "\r\n";
				// The configurations come a page at a time; each response's NextToken asks for the
				// next, and the last response has none.
				do
				{
					responseLicenseConfigurations = client.ListLicenseConfigurations(requestLicenseConfigurations);
					for (int i = 0; i < responseLicenseConfigurations.LicenseConfigurations.Count; i++)
					{
						LicenseConfiguration ConfigurationMain = responseLicenseConfigurations.LicenseConfigurations[i];
						for (int j = 0; j < ConfigurationMain.ProductInformationList.Count; j++)
						{
							ProductInformation ConfigurationDetail = ConfigurationMain.ProductInformationList[j];
							for (int k = 0; k < ConfigurationDetail.ProductInformationFilterList.Count; k++)
							{
								// Only filters that use EQUALS on engine edition, application name or
								// platform name are reported; other comparators and filter names
								// produce no output.
								if ((ConfigurationDetail.ProductInformationFilterList[k].ProductInformationFilterComparator == "EQUALS") && ((ConfigurationDetail.ProductInformationFilterList[k].ProductInformationFilterName == "Engine Edition") || (ConfigurationDetail.ProductInformationFilterList[k].ProductInformationFilterName == "Application Name") || (ConfigurationDetail.ProductInformationFilterList[k].ProductInformationFilterName == "Platform Name")))
								{
									for (int l = 0; l < ConfigurationDetail.ProductInformationFilterList[k].ProductInformationFilterValue.Count; l++)
									{
										// One block is written per filter value, and the
										// configuration-level license and consumed counts repeat in
										// each block, so a filter with values A and B gives two blocks
										// with the same counts.
										strOut += "SkuPartNumber:" + ConfigurationDetail.ProductInformationFilterList[k].ProductInformationFilterValue[l] + "\r\n";
										strOut += "FilterName:" + ConfigurationDetail.ProductInformationFilterList[k].ProductInformationFilterName + "\r\n";
										strOut += "ConfigurationName:" + ConfigurationMain.Name + "\r\n";
										strOut += "ResourceType:" + ConfigurationDetail.ResourceType + "\r\n";
										strOut += "ActiveUnits:" + ConfigurationMain.LicenseCount + "\r\n";
										strOut += "ConsumedUnits:" + ConfigurationMain.ConsumedLicenses + "\r\n";
									}
								}
							}
						}
					}
					requestLicenseConfigurations.NextToken = responseLicenseConfigurations.NextToken;
				}
				while (requestLicenseConfigurations.NextToken != null);
			}
			catch (Exception ex)
            {
                strOut = "$$" + ex.Message;
            }
            return strOut;
        }

        /// <summary>
        /// Runs a PowerShell script, or two scripts joined by "|||", and flattens every output
        /// object into "Name:Value" lines after a leading "$". The first pipeline error or
        /// exception is appended as "$" plus its text, so a caller can find failures after any
        /// output already gathered.
        /// </summary>
        private static string ExecutePowershellCommands(string strCommandText, string sUser, string sPassword)
        {
            string strContent = "$";
            // When this fixed file exists, its text is returned as is and no PowerShell runs at
            // all.
            if (File.Exists(@"f:\temp\msol_testcontent.txt"))
            {
                System.IO.StreamReader sr = File.OpenText(@"f:\temp\msol_testcontent.txt");
                strContent = sr.ReadToEnd();
                sr.Close();
                return strContent;
            }
            try
            {
                InitialSessionState iss = InitialSessionState.CreateDefault();
                using Runspace runspace = RunspaceFactory.CreateRunspace(iss);
                runspace.Open();
                Collection<PSObject> PSOutput;
                // Connect-MsolService is called only when both user and password are non-empty;
                // otherwise the scripts run in an unauthenticated session.
                if (sUser.Length > 0 && sPassword.Length > 0)
                {
                    SecureString passWord = new SecureString();
                    // PSCredential needs a SecureString, so the plain password is copied into one
                    // character by character.
                    for (int i = 0; i < sPassword.Length; i++)
                    {
                        passWord.AppendChar(sPassword[i]);
                    }
                    PSCredential credentialMS = new PSCredential(sUser, passWord);
                    Command commandMS = new Command("Connect-MsolService");
                    commandMS.Parameters.Add("Credential", credentialMS);
                    Pipeline pipelineMS = runspace.CreatePipeline();
                    pipelineMS.Commands.Add(commandMS);
                    PSOutput = pipelineMS.Invoke();
                    // Non-terminating cmdlet errors do not throw from Invoke; they are collected
                    // here, and only the first is reported before the runspace is closed.
                    var pipelineErrors = pipelineMS.Error.ReadToEnd();
                    if (pipelineErrors.Count > 0)
                    {
                        strContent += "$" + pipelineErrors[0].ToString();
                        runspace.Close();
                        return strContent;
                    }
                }
                string strCommandTextGet = strCommandText;
                string strCommandTextSet = "";
                // Splits the command at the first separator, so "A|||B" runs "A" first and then
                // "B"; the +3 skips the three separator characters.
                if (strCommandText.Contains(@"|||"))
                {
                    strCommandTextGet = strCommandText.Substring(0, strCommandText.IndexOf(@"|||"));
                    strCommandTextSet = strCommandText.Substring(strCommandText.IndexOf(@"|||") + 3);
                }
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.AddScript(strCommandTextGet);
                PSOutput = pipeline.Invoke();
                var pipelineError = pipeline.Error.ReadToEnd();
                if (pipelineError.Count > 0)
                {
                    strContent += "$" + pipelineError[0].ToString();
                    runspace.Close();
                    return strContent;
                }
                for (int i = 0; i < PSOutput.Count; i++)
                {
                    PSObject PSObjItem = PSOutput[i];
                    // Select-Object in the scripts limits these properties to the listed columns;
                    // a null value yields an empty text after the colon.
                    foreach (PSPropertyInfo PSObjProp in PSObjItem.Properties)
                    {
                        strContent += PSObjProp.Name + ":";
                        strContent += PSObjProp.Value + "\r\n";
                    }
                }
                // The second script runs in the same runspace, so it keeps the MSOnline connection
                // made above, and its lines are appended after the first script's.
                if (strCommandTextSet.Length > 0)
                {
                    Pipeline pipeline1 = runspace.CreatePipeline();
                    pipeline1.Commands.AddScript(strCommandTextSet);
                    PSOutput = pipeline1.Invoke();
                    var pipelineError1 = pipeline1.Error.ReadToEnd();
                    if (pipelineError1.Count > 0)
                    {
                        strContent += "$" + pipelineError1[0].ToString();
                        runspace.Close();
                        return strContent;
                    }
                    for (int i = 0; i < PSOutput.Count; i++)
                    {
                        PSObject PSObjItem = PSOutput[i];
                        foreach (PSPropertyInfo PSObjProp in PSObjItem.Properties)
                        {
                            strContent += PSObjProp.Name + ":";
                            strContent += PSObjProp.Value + "\r\n";
                        }
                    }
                }
                runspace.Close();
            }
            catch (Exception ex)
            {
                // The message is also printed, even when the result will later be sent over a
                // pipe.
                Console.WriteLine(ex.Message);
                strContent = strContent + "$" + ex.Message;
            }
            return strContent;
        }

        /// <summary>
        /// With three or more arguments, args[0] is the command, args[1] and args[2] are the user
        /// and password or key and secret, and args[3] is an optional pipe name. With one or two
        /// arguments only getsku_g is recognised, and args[1] is the pipe name.
        /// </summary>
        static void Main(string[] args)
        {
            string strPipeName = "";
            string strContent = "$";
            try
            {
                if (args.GetLength(0) > 2)
                {
                    // These checks are independent, and an unrecognised command leaves the content
                    // as the bare "$".
                    if (args[0].ToLower().Equals("getsku"))
                    {
                        strContent = ExecutePowershellCommands(@"Get-MsolAccountSku | Select-Object -Property SkuPartNumber,ActiveUnits,ConsumedUnits", args[1], args[2]);
                    }
                    if (args[0].ToLower().Equals("getusers"))
                    {
                        strContent = ExecutePowershellCommands(@"Get-MsolUser -All | Select-Object -Property UserPrincipalName,@{n='Licenses';e={ ($_.Licenses | Select -Expand accountskuid) -join "",""}}", args[1], args[2]);
                    }
                    if (args[0].ToLower().Equals("getall"))
                    {
                        // getall joins the SKU and user queries with the "|||" separator so that
                        // both run in one session under a single connection.
                        strContent = ExecutePowershellCommands(@"Get-MsolAccountSku | Select-Object -Property SkuPartNumber,ActiveUnits,ConsumedUnits" + @"|||" + @"Get-MsolUser -All | Select-Object -Property UserPrincipalName,@{n='Licenses';e={ ($_.Licenses | Select -Expand accountskuid) -join "",""}}", args[1], args[2]);
                    }
                    if (args[0].ToLower().Equals("getsku_a"))
                    {
                        strContent = GetSkuAmazon(args[1], args[2]);
                    }
                    if (args.GetLength(0) > 3)
                    {
                        strPipeName = args[3];
                    }
                }
                else if (args.GetLength(0) > 0)
                {
                    // getsku_g takes no credentials because GetSkuGoogle signs in through the
                    // interactive OAuth flow, and it is not recognised when three or more
                    // arguments are given.
                    if (args[0].ToLower().Equals("getsku_g"))
                    {
                        strContent = GetSkuGoogle();
                    }
                    if (args.GetLength(0) > 1)
                    {
                        strPipeName = args[1];
                    }
                }
                if (strPipeName.Length > 0)
                {
                    // The pipe name is a fixed prefix plus the caller's suffix, so "getsku_g abc"
                    // connects to "AuditPro_FromAuditSrv_Pipe_abc" on the local machine.
                    var myPipe = new NamedPipeClientStream("AuditPro_FromAuditSrv_Pipe_" + strPipeName);
                    // Waits up to ten seconds for the server; a timeout throws and is caught
                    // below, so the report is then neither sent nor printed.
                    myPipe.Connect(10000);
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(myPipe);
                    // WriteLine adds a final line ending after the report, and Flush pushes the
                    // buffered text into the pipe.
                    writer.WriteLine(strContent);
                    writer.Flush();
                }
                else
                {
                    // Write rather than WriteLine, so console output matches the report text
                    // exactly with no extra line ending.
                    Console.Write(strContent);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
