/*
 * Connects to an Exchange remote PowerShell endpoint over WS-Management, runs three command
 * pipelines in turn on one shared PowerShell instance and runspace, and writes each result set as
 * semicolon-separated lines to a file in the user's temp folder. Each stage has its own try/catch,
 * so a failed stage prints its message and later stages still run. The return value is 0 on
 * success; otherwise it is the code of the last stage that failed, or 4 if setup fails (for
 * example, no arguments or a failed connection).
 */
using System;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.IO;
using System.Security;

namespace extest2
{
    class Program
    {
        /// <summary>
        /// args[0] is the host, and optional args[1] and args[2] are login and password; with zero
        /// arguments, args[0] throws and the outer catch returns 4.
        /// </summary>
        static int Main(string[] args)
        {
            int error_code = 0;

            try
            {
                WSManConnectionInfo connectionInfo;
                if (args.Length == 3)
                {
                    var pass = new SecureString();

                    String login = args[1];
                    String passwd = args[2];
                    // The password is copied character by character because PSCredential takes a
                    // SecureString, not a plain string.
                    foreach (char ch in passwd) pass.AppendChar(ch);
                    PSCredential credential = new PSCredential(login, pass);

                    connectionInfo = new WSManConnectionInfo(new Uri("http://" + args[0] + "/powershell/Microsoft.Exchange"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                }
                else
                {
                    // Any argument count other than 3 lands here, including 2, so a login given
                    // without a password is ignored and no explicit credential is sent.
                    connectionInfo = new WSManConnectionInfo(new Uri("http://" + args[0] + "/powershell/Microsoft.Exchange"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", (PSCredential)null);
                }

                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell powershell = PowerShell.Create();

                // The runspace must be open before any Invoke, and a connection failure here skips
                // all three stages.
                runspace.Open();
                powershell.Runspace = runspace;

                try
                {
                    PSCommand command1 = new PSCommand();

                    command1.AddCommand("Get-ExchangeServer");
                    powershell.Commands = command1;
                    Collection<PSObject> exchServerObjColl = powershell.Invoke();
                    String exchPath = Path.GetTempPath() + "Get-ExchangeServer.csv";
                    // The using declaration disposes the writer when the try block exits, even on
                    // an exception, so lines written before a failure stay in the file.
                    using var writer = new StreamWriter(exchPath);

                    foreach (PSObject sObj in exchServerObjColl)
                    {
                        // Each row ends with a trailing semicolon, and a null property value
                        // formats as an empty field.
                        var sLine = string.Format("{0};{1};{2};{3};", sObj.Members["Name"].Value, sObj.Members["ServerRole"].Value, sObj.Members["Edition"].Value, sObj.Members["AdminDisplayVersion"].Value);
                        writer.WriteLine(sLine);
                    }
                    writer.Close();
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                    // Property might not exist, so we just skip it
                    error_code = 1;
                }

                try
                {
                    /// Get-MailboxDatabase
                    PSCommand command2 = new PSCommand();

                    command2.AddCommand("Get-MailboxDatabase");
                    // Status is passed as a switch with no value.
                    command2.AddParameter("Status");
                    var PropArr1 = new String[] { "ServerName", "DatabaseSize"};
                    // AddCommand appends to the same pipeline, so Select-Object receives the
                    // database objects and keeps only the two listed properties.
                    command2.AddCommand("Select-Object");
                    command2.AddParameter("Property", PropArr1);
                    // Replacing Commands reuses the same PowerShell instance and open runspace for
                    // the next pipeline.
                    powershell.Commands = command2;
                    Collection<PSObject> MailbDBObjColl = powershell.Invoke();
                    String MailbDBPath = Path.GetTempPath() + "Get-MailboxDatabase.csv";
                    using var writer2 = new StreamWriter(MailbDBPath);

                    foreach (PSObject sObj in MailbDBObjColl)
                    {
                        var sLine = string.Format("{0};{1};", sObj.Members["ServerName"].Value, sObj.Members["DatabaseSize"].Value);
                        writer2.WriteLine(sLine);
                    }
                    writer2.Close();
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                    error_code = 2;
                }

               try
               {
                    /// Get-MailboxStatistics
                    PSCommand command3 = new PSCommand();
                    command3.AddCommand("Get-Mailbox");
                    command3.AddParameter("ResultSize", "Unlimited");
                    string[] PropArr = { "DisplayName", "TotalItemSize", "ItemCount", "LastLogonTime" };
                    // This builds the pipeline Get-Mailbox | Get-MailboxStatistics |
                    // Select-Object, so the rows are per-mailbox statistics even though the file
                    // is named Get-Mailbox.csv.
                    command3.AddCommand("Get-MailboxStatistics");
                    command3.AddCommand("Select-Object");
                    command3.AddParameter("Property", PropArr);
                    powershell.Commands = command3;
                    Collection<PSObject> MailbStatObjColl = powershell.Invoke();
                    String MailbStatPath = Path.GetTempPath() + "Get-Mailbox.csv";
                    using var writer3 = new StreamWriter(MailbStatPath);

                    foreach (PSObject sObj in MailbStatObjColl)
                    {
                        var sLine = string.Format("{0};{1};{2};{3};", sObj.Members["DisplayName"].Value, sObj.Members["TotalItemSize"].Value, sObj.Members["ItemCount"].Value, sObj.Members["LastLogonTime"].Value);
                        writer3.WriteLine(sLine);
                    }
                    writer3.Close();
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                    error_code = 3;
                }

                // This line is reached whenever setup succeeded, because each stage catches its
                // own exceptions.
                runspace.Close();
            }
            catch(Exception ex)
            {
                Console.Write(ex.Message);
                error_code = 4;
            }

            // Later failures overwrite earlier codes: if stages 1 and 3 fail, the result is 3.
            return error_code;

        }
    }
}
