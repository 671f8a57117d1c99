/*
 * Runs the install or removal steps listed in Install.xml beside the launcher. Main records the
 * launcher folder in path, handles switches, prepares %WinDir%\Logs and probes for a distribution
 * point, then ParseInstallXML walks the section named after the mode. Each Installer element
 * passes CheckConditions and goes by Type to a Run* method that starts msiexec, wusa, sftmime,
 * cmd, cscript, powershell or the target itself and waits, after ReplaceVariables expands its
 * arguments. Shared static fields carry state between them: ReturnCode holds the last exit code,
 * which becomes the process exit code when a step fails and halts the rest.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.IO;
using System.Runtime;
using System.Text;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Principal;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Pahvant.MSI;


namespace InstallXML
{
    /// <summary>
    /// Every member is static, so the runners pass information to each other through the fields
    /// below (path, PackageName, DistributionPoint, ReturnCode) as well as through their SUCCESS or
    /// FAIL return strings.
    /// </summary>
    class Program
    {
        static string path;
        /// <summary>
        /// Value of the root element's Name attribute, set by ParseInstallXML. It is the base name
        /// of the .log, _MSIEXEC.log, _MSU.log, .sig and .mif files. RunMSU and RunMSP read it
        /// directly instead of taking a parameter, so it stays empty until Install.xml has been
        /// read.
        /// </summary>
        static string PackageName = "";
        static string iName;
        /// <summary>
        /// Either Install or Remove (after /REMOVE). ParseInstallXML matches it against section
        /// element names ignoring case, so &lt;install&gt; and &lt;INSTALL&gt; both qualify. It
        /// compares it exactly when deciding whether to write or delete the .sig file.
        /// </summary>
        static string varMODE = "Install";
        /// <summary>
        /// Download source taken from the transfer log by QueryConfigMgrDelivery, for example
        /// \\host\pkg. It stays empty when the launcher is not running from the client cache or no
        /// log line matched. RunMSI passes it as SOURCELIST in every msiexec command it builds.
        /// </summary>
        static string DistributionPoint = "";
        /// <summary>
        /// Exit code of the most recently started process, or 1 when RunExe or RunMSI cannot find
        /// their file. ParseInstallXML returns it after a failed step, so it becomes the launcher's
        /// exit code. LogError appends it to ERROR and WARNING lines in the log file.
        /// </summary>
        static int ReturnCode = 0;

        /// <summary>
        /// Shell API that writes a special folder's path into the caller's StringBuilder.
        /// GetSystemDirectory is its only caller here and supplies both the folder number and a
        /// 260-character buffer.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);
        static string ReplaceVariables(string commandline)
        {
            WindowsIdentity winIdent = WindowsIdentity.GetCurrent();
            string userName = winIdent.Name;

            string[] names = userName.Split('\\');
            string Domain = names[0];
            commandline = commandline.Replace("@USERDOMAIN", Domain);

            // DNS domain the machine belongs to. On a workgroup machine this is empty, which makes
            // @DOMAIN vanish from the string.
            string ActiveDomain = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
            commandline = commandline.Replace("@DOMAIN", ActiveDomain);

            // Short Domains
            string[] domainparts = ActiveDomain.Split('.');
            // Split always yields at least one element. A DNS domain of corp.local therefore gives
            // @SHORTDOMAIN = corp, and an empty domain gives an empty short name.
            try
            {
                string ShortDomain = domainparts[0];
                commandline = commandline.Replace("@SHORTDOMAIN", ShortDomain);
            }
            catch 
            {
            }

            // path is already lowercase and carries a leading \\ when the launcher runs from a
            // share, for example \\server\share\pkg.
            commandline = commandline.Replace("@PATH", path);

            // Return Comspec
            string comSpec = System.Environment.GetEnvironmentVariable("COMSPEC");
            commandline = commandline.Replace("@COMSPEC", comSpec);

            // Product Name
            var productNm = Convert.ToString(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", ""));
            // Registry.GetValue returns the supplied default when the value is absent and null
            // when the key is absent. Convert.ToString maps null to an empty string, so
            // @PRODUCTNAME never receives a null replacement.
            commandline = commandline.Replace("@PRODUCTNAME", productNm);

            // This reports the architecture seen by this process, so a 32-bit launcher on 64-bit
            // Windows receives the WOW64 value x86.
            string cpuArch = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            commandline = commandline.Replace("@CPUArch", cpuArch);

            // determineOS gives a display name such as Windows 10, or an empty string for a
            // version it does not list.
            commandline = commandline.Replace("@OSYSTEM", determineOS());

            // Handles prevents effective escaping the escaping of quotes.  EG \\'  
            commandline = commandline.Replace(@"\\'", "^%#ESCQUOTE#%^");
            // Both escaped forms are parked under placeholder markers so that the bulk quote swap
            // below leaves them alone. They are restored afterwards.
            commandline = commandline.Replace(@"\'", "^%#SINGLEQUOTE#%^");

            // Every remaining single quote becomes a double quote, letting XML attributes carry
            // quoted paths. Traced: 'C:\My App\a.exe' \'y\' \\'z becomes "C:\My App\a.exe" 'y'
            // \'z. A single-quoted value ending in a backslash, such as 'C:\pkg\', ends in \' and
            // so keeps a single quote there. Values substituted above, such as @PATH or @COMSPEC,
            // pass through this swap; values substituted below do not.
            commandline = commandline.Replace("'", @"""");
            // The literal three-character marker ["] is another way to write a double quote. It is
            // handled after the single-quote swap, so that swap cannot disturb it.
            commandline = commandline.Replace("[" + "\"" + "]", "\"");
            commandline = commandline.Replace("^%#ESCQUOTE#%^", @"\'");
            commandline = commandline.Replace("^%#SINGLEQUOTE#%^", @"'");


            // @PCNAME is the NetBIOS machine name, while @COMPUTERNAME below is the DNS form from
            // GetFQDN, for example PC01 versus PC01.corp.local.
            commandline = commandline.Replace("@PCNAME", System.Environment.MachineName);

            string FQDN = GetFQDN();
            commandline = commandline.Replace("@COMPUTERNAME", FQDN);

            try
            {
                // Connecting a UDP client sends no packet. It only makes the OS pick the local
                // interface that routes to the account domain name, resolved as a host, and that
                // interface's address replaces @IPADDRESS. If the name does not resolve, the
                // exception is swallowed and the token stays in the string unchanged.
                UdpClient u = new UdpClient(Domain, 1);
                IPAddress localIPAddress = ((IPEndPoint)u.Client.LocalEndPoint).Address;
                commandline = commandline.Replace("@IPADDRESS", localIPAddress.ToString());
            }
            catch
            {
            }

            string Windir = System.Environment.GetEnvironmentVariable("WINDIR");
            commandline = commandline.Replace("@WINDIR", Windir);

            string System32dir = System.Environment.SystemDirectory;
            commandline = commandline.Replace("@SYSTEMDIR", System32dir);

            // TEMP, APPDATA and HOMEDRIVE come from this process's environment. They describe the
            // account the launcher runs as, which need not be the logged-on user.
            string Tempdir = System.Environment.GetEnvironmentVariable("TEMP");
            commandline = commandline.Replace("@TEMP", Tempdir);

            string AllProfiles = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
            commandline = commandline.Replace("@AllUsersProfile", AllProfiles);

            string AppData = System.Environment.GetEnvironmentVariable("APPDATA");
            commandline = commandline.Replace("@Appdata", AppData);

            string Homedrive = System.Environment.GetEnvironmentVariable("HOMEDRIVE");
            commandline = commandline.Replace("@Homedrive", Homedrive);

            string Logonserver = System.Environment.GetEnvironmentVariable("LOGONSERVER");
            commandline = commandline.Replace("@Logonserver", Logonserver);

            string SiteName = System.Environment.GetEnvironmentVariable("SITENAME");
            commandline = commandline.Replace("@SITENAME", SiteName);

            // Return combined string
            return commandline;
        }
        /// <summary>
        /// Maps Environment.OSVersion to a display name, first by platform family and then by major
        /// and minor version or build number. Any combination not listed falls out of both switches
        /// to the empty string. Traced: 10.0.22631 on Win32NT gives Windows 11, 10.0.19045 gives
        /// Windows 10, and 6.1 gives Windows 7.
        /// </summary>
        static string determineOS()
        {
            // Return OS Version
            System.OperatingSystem osInfo = System.Environment.OSVersion;

            // Test for Platform Type
            //  PlatformID
            switch (osInfo.Platform)
            {
                case System.PlatformID.Win32Windows:
                    // The 9x family is told apart by minor version alone: 0, 10 and 90.
                    switch (osInfo.Version.Minor)
                    {
                        case 0:
                            return "Windows 95";

                        case 10:
                            if (osInfo.Version.Revision.ToString() == "2222A")
                                return "Windows 98 Second Edition";
                            else
                                return "Windows 98";

                        case 90:
                            return "Windows Me";
                    }
                    // break leaves the outer switch, so an unlisted minor version reaches the
                    // empty-string return.
                    break;
                case System.PlatformID.Win32NT:
                    switch (osInfo.Version.Major)
                    {
                        case 3:
                            return "Windows NT 3.51";

                        case 4:
                            return "Windows NT 4.0";

                        case 5:
                            if (osInfo.Version.Minor == 0)
                                return "Windows 2000";
                            else
                                return "Windows XP";

                        // Every 6.x minor version above 2 is reported as Windows 8.1.
                        case 6:
                            if (osInfo.Version.Minor == 0)
                                return "Windows Vista";
                            else if (osInfo.Version.Minor == 1)
                                return "Windows 7";
                            else if (osInfo.Version.Minor == 2)
                                return "Windows 8";
                            else
                                return "Windows 8.1";

                        case 10:
                            // Windows 11 keeps major version 10, so build 22000 is the dividing
                            // line: 10.0.21999 reports Windows 10 and 10.0.22000 reports Windows
                            // 11.
                            if (osInfo.Version.Build < 22000)
                                return "Windows 10";
                            else
                                return "Windows 11";
                    }
                    break;
            }
            // Return empty if OS is unknown
            return "";
        }
        public static string GetFQDN()
        {
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostName = Dns.GetHostName();

            string fqdn = "";
            // String.Contains("") is true, so on a machine with no DNS domain the bare host name
            // is returned, not a name ending in a dot. Traced: host pc01 with domain corp.local
            // gives pc01.corp.local, and host pc01.corp.local is kept as it is.
            if (!hostName.Contains(domainName))
                fqdn = hostName + "." + domainName;
            else
                fqdn = hostName;

            return fqdn;
        }
        /// <summary>
        /// Turns an Install.xml file reference into a path by checking, in order, the name under
        /// path if it exists, a drive-letter path as given, and an existing UNC path; a later match
        /// overwrites an earlier one. If nothing matched and the name is not empty, path\name is
        /// returned anyway, so callers must test existence themselves. An empty name returns empty,
        /// which confirmFileExists treats as present.
        /// </summary>
        public static string ReturnFullPath(string Filename)
        {
            string ExeFullPath = "";

            // If the file is specified as with priority for replacement variables, replace them first
            Filename = ReplaceVariables(Filename);
            // These probe messages go to the console only, not to the log file.
            Console.WriteLine("  Testing " + path + '\\' + Filename);

            // Check if file is in subdirectory 
            if (confirmFileExists(path + '\\' + Filename) == true)
            {
                Console.WriteLine("  File Exists in path");
                // Traced: path c:\pkg with setup.exe present there gives c:\pkg\setup.exe.
                ExeFullPath = path + '\\' + Filename;
            }

            // Check if file is a fully path'd specification    
            // either as a networkpath or with a drive letter 
            if (Filename.IndexOf(":\\") == 1)
            {
                Console.WriteLine("  File Exists as hardcoded reference");
                // A colon-backslash at index 1 marks a drive-letter path, accepted without an
                // existence check. RunMSI targets arrive already prefixed with path, so this
                // branch is what keeps them. Traced: c:\pkg\c:\pkg\a.msi does not exist, so the
                // name c:\pkg\a.msi is used as given. When path is a share, the UNC branch below
                // does the same job.
                ExeFullPath = Filename;
            }

            // Check if file is a UNC Path
            if (Filename.IndexOf(@"\\") == 0)
            {
                Console.WriteLine("  UNC Path");
                // A leading \\ marks a share path, which is kept only if the file is found there.
                if (confirmFileExists(Filename) == true)
                {
                    Console.WriteLine("  File Exists as UNC reference");
                    ExeFullPath = Filename;
                }

            }

            // A named file that is not found counts as absent
            if (ExeFullPath.Length == 0 & Filename.Length > 0)
            {
                ExeFullPath = path + '\\' + Filename;
            }

            Console.WriteLine("  ExeFullFath = " + ExeFullPath);
            return ExeFullPath;
        }
        /// <summary>
        /// Runs an arbitrary installer and judges it against a list of allowed exit codes instead
        /// of fixed values. If ReturnFullPath's result is missing, no process starts, ReturnCode
        /// becomes 1 and a FAIL MIF is written. Otherwise the exit code is compared with each
        /// comma-separated entry of ReturnCodeString (the Args2 attribute). Traced: Args2 "0, 3010"
        /// with exit 3010 matches after trimming and gives SUCCESS. An empty Args2 splits into one
        /// empty entry, which no exit code equals, so the step fails.
        /// </summary>
        public static string RunExe(string varEXEfile, string varSwitch, string varPackageName, string ReturnCodeString, string iName)
        {
            string ExeFullPath = "";
            ExeFullPath = ReturnFullPath(varEXEfile);

            if (confirmFileExists(ExeFullPath) == true)
            {
                ProcessStartInfo startinfo = new ProcessStartInfo(ExeFullPath);
                // With UseShellExecute off, the file is started directly as a child process under
                // the same account, and console programs share the launcher's console window.
                startinfo.UseShellExecute = false;
                startinfo.Verb = "runas";
                startinfo.Arguments = ReplaceVariables(varSwitch);
                startinfo.WorkingDirectory = path;


                // Run Silent Install
                LogError(iName + "EXE: " + ExeFullPath + " ARGS = " + startinfo.Arguments, "INFORMATION", 3);

                // WaitForExit has no timeout, so steps run strictly one after another and a child
                // that never exits holds the launcher indefinitely.
                Process process = Process.Start(startinfo);
                process.WaitForExit();
                ReturnCode = process.ExitCode;

                String[] AllowableCodes = ReturnCodeString.Split(',');

                bool CodeMatched = false;
                // This loop variable hides the static ReturnCode field only inside the loop. After
                // the loop, ReturnCode again means the field holding the real exit code.
                foreach (String ReturnCode in AllowableCodes)
                {
                    Console.WriteLine("Allowable Exit Code = " + ReturnCode);

                    // Entries are trimmed but compared as text, so an entry written as 00 does not
                    // match exit code 0. There is no break, so a duplicated entry logs its match
                    // twice.
                    if (process.ExitCode.ToString() == ReturnCode.Trim())
                    {
                        LogError(iName + " Allowable Exit Code Received = " + process.ExitCode, "INFORMATION", 3);
                        CodeMatched = true;
                    }
                }

                // From here ReturnCodeString holds the actual exit code as text; the log lines
                // below are its only use.
                ReturnCodeString = process.ExitCode.ToString();
                if (CodeMatched)
                {
                    LogError(iName + " Successful Install ", "INFORMATION", 3);
                    CreateStatusMIF(varPackageName, "SUCCESS", "Successful Install", iName);
                    LogError(iName + " Install Success Return Code = " + ReturnCodeString, "INFORMATION", 3);
                    return "SUCCESS";
                }
                else
                {
                    LogError(iName + " Invalid Exit Code Received = " + process.ExitCode, "ERROR", 3);
                    CreateStatusMIF(varPackageName, "FAIL", "Failed Install " + varEXEfile, iName);
                    LogError(iName + " Install Failed Return Code = " + ReturnCodeString, "INFORMATION", 3);
                    ReturnCode = process.ExitCode;
                    return "FAIL";
                }
            }
            // Installer not valid
            else
            {
                // No process ran, so 1 is recorded, and it becomes the launcher's exit code when
                // this failure stops the run.
                ReturnCode = 1;
                CreateStatusMIF(varPackageName, "FAIL", "Failed Install " + varEXEfile, iName);
                return "FAIL";
            }
        }
        /// <summary>
        /// Installs an MSI after reconciling it with any installed copy of the same ProductCode.
        /// varMSIFile arrives already prefixed with path, varMSTfile is the Args attribute, and
        /// Switches is Args2. An older installed version, or the same version registered under a
        /// different ProductName, is removed first through RunMSIRemoval. The same version under
        /// the same name skips msiexec and reports success. An installed newer version is not
        /// removed, and the install still runs.
        /// </summary>
        public static string RunMSI(string varMSIFile, string varMSTfile, string Switches, string varPackageName, string iName)
        {
            string MSIFullPath = "";
            string MSTFullPath = "";
            bool NeedsInstall = true;

            MSIFullPath = ReturnFullPath(varMSIFile);
            MSTFullPath = ReturnFullPath(varMSTfile);

            // Validate MSI existence
            if (confirmFileExists(MSIFullPath) == false)
            {
                // A missing MSI fails immediately with ReturnCode 1, before any product lookup.
                Console.WriteLine("MSI File " + MSIFullPath + " Not Present");
                ReturnCode = 1;
                CreateStatusMIF(varPackageName, "FAIL", "ErrorCode: " + ReturnCode, iName);
                return "FAIL";
            }

            // Validate MST existence (if required)
            if (varMSTfile.Length > 0 & confirmFileExists(MSTFullPath) == false)
            {
                // Only a named transform is checked. An empty Args means no transform, and its
                // empty resolved path passes confirmFileExists anyway.
                Console.WriteLine("MST File " + MSTFullPath + " Not Present");
                ReturnCode = 1;
                CreateStatusMIF(varPackageName, "FAIL", "ErrorCode: " + ReturnCode, iName);
                return "FAIL";
            }

            string MSIPackageCode = MSIGetProductCode(varMSIFile);
            // Both reads open the package read-only through the MSI database API. The version must
            // be dot-separated integers such as 1.2.3; Convert.ToInt32 below throws on anything
            // else, and the third part is indexed whenever major and minor match.
            string MSIVersion = MSIGetProductVersion(varMSIFile);

            // Ensure older versions of a product are not already installed
            string[] VersionParts = MSIVersion.Split('.');

            // Attempt to Open the Registry Key for the Product GUID
            RegistryKey RegKey = Registry.ClassesRoot.OpenSubKey(@"Installer\Products\" + packguid(MSIPackageCode));

            // The key exists only when a product with this ProductCode is registered under
            // HKCR\Installer\Products. When it is absent, the install proceeds without any
            // removal.
            if (RegKey != null)
            {
                // The Version value is a packed number that versionfromreg unpacks; for example
                // 16908291, which is hex 01020003, gives major 1, minor 2, build 3. ProductName is
                // the name the installed product registered, compared below with the Install.xml
                // package name.
                int[] regversion = versionfromreg(RegKey.GetValue("Version").ToString());
                string ProductNameInstalled = RegKey.GetValue("ProductName").ToString();

                if (regversion.Length == 3)
                {
                    // Installed Major version is Older
                    if (regversion[0] < Convert.ToInt32(VersionParts[0]))
                    {
                        // Traced: installed 1.4.0 against package 2.0.0 differs at major, 1 < 2,
                        // so the installed product is removed before installing.
                        Console.WriteLine("Existing Product - lower Major Version");
                        RunMSIRemoval(MSIPackageCode, ProductNameInstalled, iName);
                    }
                    else if (regversion[0] == Convert.ToInt32(VersionParts[0]))
                    {
                        // Installed Minor version is Older
                        if (regversion[1] < Convert.ToInt32(VersionParts[1]))
                        {
                            // Reached only when the majors match, for example installed 2.1.9
                            // against package 2.3.0.
                            Console.WriteLine("Existing Product - lower Minor Version");
                            RunMSIRemoval(MSIPackageCode, ProductNameInstalled, iName);
                        }
                        else if (regversion[1] == Convert.ToInt32(VersionParts[1]))
                            // Installed Micro version is Older
                            if (regversion[2] < Convert.ToInt32(VersionParts[2]))
                            {
                                // The third field decides when major and minor match: installed
                                // 2.3.1 against package 2.3.4 triggers removal.
                                Console.WriteLine("Existing Product - lower version");
                                RunMSIRemoval(MSIPackageCode, ProductNameInstalled, iName);
                            }
                            else
                            {
                                // Installed Versions are the same
                                if (regversion[2] == Convert.ToInt32(VersionParts[2]))
                                {
                                    // Check if the package being installed is different to the already installed package
                                    if (ProductNameInstalled != varPackageName)
                                    {
                                        // Same version, but registered under a different
                                        // ProductName than this package's Name, so the installed
                                        // copy is removed and the package installed fresh. Because
                                        // ProductNameInstalled is passed as the package name,
                                        // RunMSIRemoval names its log and MIF after the installed
                                        // product and deletes that name's .sig.
                                        LogError(iName + "InstalledPackageName = " + ProductNameInstalled, "INFORMATION", 3);
                                        RunMSIRemoval(MSIPackageCode, ProductNameInstalled, iName);
                                    }
                                    else
                                    {
                                        // Identical version and name: msiexec is skipped, and the
                                        // final else branch reports success.
                                        NeedsInstall = false;
                                        Console.WriteLine("Product Already Installed");
                                    }
                                }
                            }
                    }
                }

                RegKey.Close();
            }
            else
            {
                // No registration exists for this ProductCode, so no removal is attempted.
                Console.WriteLine("Existing Product Not Found");
            }


            if (NeedsInstall == true)
            {
                if (varMSTfile == "")
                {
                    // The two branches below pass identical arguments, including SOURCELIST, so a
                    // change to one command line must be mirrored in the other.
                    if (DistributionPoint.Length > 0)
                    {
                        LogError("Installing with Distribution Point " + DistributionPoint, "INFORMATION", 3);
                        ProcessStartInfo startinfo = new ProcessStartInfo("Msiexec.exe");
                        startinfo.UseShellExecute = false;
                        startinfo.Verb = "runas";
                        // The whole command passes through ReplaceVariables, so a single quote in
                        // the MSI path or in Switches becomes a double quote. Traced with path
                        // c:\pkg and package App: /i "c:\pkg\app.msi" /qn ALLUSERS=1
                        // REBOOT=ReallySuppress /l*v "C:\Windows\Logs\App_MSIEXEC.log"
                        // SOURCELIST="\\host\pkg", followed by the Switches text.
                        startinfo.Arguments = ReplaceVariables(" /i " + '"' + MSIFullPath + '"' + " /qn" + " ALLUSERS=1 REBOOT=ReallySuppress" + " /l*v " + '"' + System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + "_MSIEXEC.log" + '"' + " SOURCELIST=" + '"' + DistributionPoint + '"' + " " + Switches);
                        startinfo.WorkingDirectory = path;

                        // Create the process info
                        Process process = Process.Start(startinfo);
                        process.WaitForExit();

                        ReturnCode = process.ExitCode;
                    }
                    else
                    {
                        LogError("Installing without Distribution Point " + DistributionPoint, "INFORMATION", 3);
                        ProcessStartInfo startinfo = new ProcessStartInfo("Msiexec.exe");
                        startinfo.UseShellExecute = false;
                        startinfo.Verb = "runas";
                        startinfo.Arguments = ReplaceVariables(" /i " + '"' + MSIFullPath + '"' + " /qn" + " ALLUSERS=1 REBOOT=ReallySuppress" + " /l*v " + '"' + System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + "_MSIEXEC.log" + '"' + " SOURCELIST=" + '"' + DistributionPoint + '"' + " " + Switches);
                        startinfo.WorkingDirectory = path;

                        // Create the process info
                        Process process = Process.Start(startinfo);
                        process.WaitForExit();

                        ReturnCode = process.ExitCode;
                    }
                }
                else
                {
                    LogError("Installing MSI With Transform", "INFORMATION", 3);

                    if (DistributionPoint.Length > 0)
                    {
                        Console.WriteLine("Installing with Distribution Point " + DistributionPoint);
                        ProcessStartInfo startinfo = new ProcessStartInfo("Msiexec.exe");
                        startinfo.UseShellExecute = false;
                        startinfo.Verb = "runas";
                        // This adds TRANSFORMS with the resolved MST path, for example
                        // TRANSFORMS="c:\pkg\custom.mst", ahead of the log switch. Otherwise the
                        // command is the same as the one built without a transform.
                        startinfo.Arguments = ReplaceVariables(" /i " + '"' + MSIFullPath + '"' + " /qn" + " ALLUSERS=1 REBOOT=ReallySuppress" + " TRANSFORMS=" + '"' + MSTFullPath + '"' + " /l*v " + '"' + System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + "_MSIEXEC.log" + '"' + " SOURCELIST=" + '"' + DistributionPoint + '"' + " " + Switches);
                        startinfo.WorkingDirectory = path;

                        // Create the process info
                        Process process = Process.Start(startinfo);
                        process.WaitForExit();

                        ReturnCode = process.ExitCode;
                    }
                    else
                    {
                        LogError("Installing MSI Without Distribution Point", "INFORMATION", 3);
                        ProcessStartInfo startinfo = new ProcessStartInfo("Msiexec.exe");
                        startinfo.UseShellExecute = false;
                        startinfo.Verb = "runas";
                        startinfo.Arguments = ReplaceVariables(" /i " + '"' + MSIFullPath + '"' + " /qn" + " ALLUSERS=1 REBOOT=ReallySuppress" + " TRANSFORMS=" + '"' + MSTFullPath + '"' + " /l*v " + '"' + System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + "_MSIEXEC.log" + '"' + " SOURCELIST=" + '"' + DistributionPoint + '"' + " " + Switches);
                        startinfo.WorkingDirectory = path;

                        // Create the process info
                        Process process = Process.Start(startinfo);
                        process.WaitForExit();

                        ReturnCode = process.ExitCode;
                    }

                   
                }

                LogError("MSIExec Return Code:" + ReturnCode, "INFORMATION", 3); 

                // Only 0 and 3010 count as success. Every other msiexec code goes to the failure
                // branch.
                switch (ReturnCode)
                {
                    // Success
                    case 0:

                        LogError("MSI Successful install " + ReturnCode, "INFORMATION", 3); 
                        CreateStatusMIF(varPackageName, "SUCCESS", "Succesful Install", iName);

                        // Delete the Logs
                        try
                        {
                            // Console-only notice. The File.Delete below is what removes the
                            // verbose log; on failure the log is kept.
                            Console.WriteLine(@"Deleting Log: " + '"' + System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + "_MSIEXEC.log" + '"');
                            // The delete and the .sig write share one try. If the delete throws,
                            // the .sig is not written, and neither error changes the SUCCESS
                            // result. The .sig holds the account name followed by today's date at
                            // midnight in the current culture's format.
                            System.IO.File.Delete(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + "_MSIEXEC.log");

                            // Create a successful install signature for detection replication
                     
                            System.IO.File.WriteAllText(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + @".sig", Environment.UserName + " " + System.DateTime.Today);
                        }
                        catch 
                        {
                           
                        }

                        LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3); 
                        return "SUCCESS";

                    case 3010:

                        // 3010 is treated as success, and the MIF text records that a reboot is
                        // required. Nothing in this method restarts the machine.
                        LogError("MSI Succesful Install Reboot required" + ReturnCode, "INFORMATION", 3); 
                        CreateStatusMIF(varPackageName, "SUCCESS", "Succesful Install - Reboot required", iName);

                        // Delete the Logs
                        try
                        {
                            System.IO.File.Delete(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + "_MSIEXEC.log");

                            // Create a successful install signature for detection replication
                      
                            System.IO.File.WriteAllText(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + @".sig", Environment.UserName + " " + System.DateTime.Today);
                        }
                        catch 
                        {
           
                        }

                        LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3); 
                        return "SUCCESS";

                    default:

                        // Log the failure

                        LogError("MSI Failure :" + ReturnCode, "INFORMATION", 3); 
                        // The verbose log stays in place on failure. ParseInstallXML will not
                        // delete it either, because its cleanup runs only after an error-free
                        // section.
                        CreateStatusMIF(varPackageName, "FAIL", "ErrorCode: " + ReturnCode, iName);

                        LogError(iName + " Install Failed Return Code = " + ReturnCode, "INFORMATION", 3); 
                        return "FAIL";
                }
            }
            else
            {
                // No process ran on this path, so ReturnCode still holds whatever an earlier step
                // left.
                LogError("MSI Success Product Already Installed" + ReturnCode, "INFORMATION", 3); 
                CreateStatusMIF(varPackageName, "SUCCESS", "Product Already Installed", iName);
                return "SUCCESS";
            }
        }
        /// <summary>
        /// Installs a Windows update package through wusa.exe, quietly and without restarting,
        /// logging to %WinDir%\Logs\&lt;PackageName&gt;_MSU.log. The file is not checked for
        /// existence beforehand. Four exit codes count as success and write a SUCCESS MIF; any
        /// other code writes a FAIL MIF. The package name comes from the static field, not from a
        /// parameter.
        /// </summary>
        public static string RunMSU(string varMSUFile, string iName)
        {
            
            // This echoes the argument string before ReplaceVariables, so tokens and single quotes
            // appear here unexpanded.
            Console.WriteLine(@"""" + varMSUFile + @"""" + " /quiet /norestart /log:" + '"' + System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + PackageName + "_MSU.log" + '"');
            ProcessStartInfo startinfo = new ProcessStartInfo("Wusa.exe");
            startinfo.UseShellExecute = false;
            startinfo.Verb = "runas";
            // The argument string is built exactly like the echoed line and then expanded. Because
            // ReplaceVariables also translates quotes, an apostrophe in the update's path turns
            // into a double quote.
            startinfo.Arguments = ReplaceVariables(@"""" + varMSUFile + @"""" + " /quiet /norestart /log:" + '"' + System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + PackageName + "_MSU.log" + '"');
            startinfo.WorkingDirectory = path;

            // Create the process info
            Process process = Process.Start(startinfo);
            process.WaitForExit();

            ReturnCode = process.ExitCode;

            switch (process.ExitCode)
            {
                // Success
                case 0:
                    CreateStatusMIF(PackageName, "SUCCESS", "Successful Patch install", iName);
                    LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3);
                    return "SUCCESS";

                // Success Reboot Required
                case 3010:
                    CreateStatusMIF(PackageName, "SUCCESS", "Successful Patch install - Reboot Required", iName);
                    LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3);
                    return "SUCCESS";

                // Patch Already Installed
                case 240006:
                    CreateStatusMIF(PackageName, "SUCCESS", "Successful - Patch already install", iName);
                    LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3);
                    return "SUCCESS";

                // A second already-installed exit code; the MIF description carries its number so
                // the two cases can be told apart.
                case 2359302:
                    CreateStatusMIF(PackageName, "SUCCESS", "Successful - Patch already installed (2359302)", iName);
                    LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3);
                    return "SUCCESS";

            }

            LogError(iName + " Install Failed Return Code = " + ReturnCode, "INFORMATION", 3);
            CreateStatusMIF(PackageName, "FAIL", "ErrorCode: " + ReturnCode, iName);
            return "FAIL";
        }
        /// <summary>
        /// Applies a patch with msiexec /p, reinstalling all features in omus mode and logging to
        /// %WinDir%\Logs\&lt;PackageName&gt;_MSIEXEC.log. The patch path is wrapped in single
        /// quotes, which ReplaceVariables turns into double quotes: /p 'c:\pkg\fix.msp' becomes /p
        /// "c:\pkg\fix.msp". Exit codes 0, 3010 and 1605 count as success. Unlike most runners, a
        /// successful patch writes no MIF; only a failure writes one.
        /// </summary>
        public static string RunMSP(string varMSPFile, string iName)
        {
            ProcessStartInfo startinfo = new ProcessStartInfo("Msiexec.exe");
            startinfo.UseShellExecute = false;
            startinfo.Verb = "runas";
            startinfo.Arguments = ReplaceVariables(" /p " + "'" + varMSPFile + "'" + " /qn REINSTALL=ALL REINSTALLMODE=omus" + " /l*v " + '"' + System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + PackageName + "_MSIEXEC.log" + '"');
            startinfo.WorkingDirectory = path;

            // Create the process info
            Process process = Process.Start(startinfo);

            // Printed after the process has started, so this line can appear after the child's own
            // console output.
            Console.WriteLine("   Msiexec.exe " + startinfo.Arguments);

            process.WaitForExit();

            ReturnCode = process.ExitCode;

            // Test Exit code for a correct expected return code

            switch (process.ExitCode)
            {
                // Success
                case 0:
                    Console.WriteLine("  Return 0");
                    LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3);
                    return "SUCCESS";


                // Success Reboot Required
                case 3010:
                    Console.WriteLine("  Return 3010");
                    LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3);
                    return "SUCCESS";

                // Patch Already Installed
                case 1605:
                    Console.WriteLine("  Return 1605");
                    LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3);
                    return "SUCCESS";

            }
            // Failure

  
            Console.WriteLine("  Return Fail " + process.ExitCode);

            LogError(iName + " Install Failed Return Code = " + ReturnCode, "INFORMATION", 3);
            CreateStatusMIF(PackageName, "FAIL", "ErrorCode: " + ReturnCode, iName);
            return "FAIL";
        }
        /// <summary>
        /// Adds and publishes a virtualised application package globally through sftmime. Target is
        /// the manifest and Args the SFT file, both joined to path with a backslash, and the
        /// package is registered under PackageName. Only exit code 0 succeeds. A failure writes a
        /// FAIL MIF, while success writes none and only logs the command used.
        /// </summary>
        public static string RunAppV(string AppVManifest, string SftFile, string varPackageName, string iName)
        {
            ProcessStartInfo startinfo = new ProcessStartInfo("sftmime.exe");
            startinfo.UseShellExecute = false;
            startinfo.Verb = "runas";
            // Traced with path c:\pkg and package App: /ADD package:App /manifest
            // c:\pkg\app_manifest.xml /overrideurl c:\pkg\app.sft /GLOBAL.
            startinfo.Arguments = ReplaceVariables("/ADD package:" + varPackageName + " /manifest " + path + @"\" + AppVManifest + " /overrideurl " + path + @"\" + SftFile + " /GLOBAL");
            startinfo.WorkingDirectory = path;

            // Create the process info

            Process process = Process.Start(startinfo);
            process.WaitForExit();
            ReturnCode = process.ExitCode;
            if (ReturnCode != 0)
            {
                LogError(iName + " Install Failed Return Code = " + ReturnCode, "INFORMATION", 3);
                CreateStatusMIF(varPackageName, "FAIL", "ErrorCode: " + ReturnCode, iName);
                return "FAIL";
            }

            LogError(iName  + " Install Success /ADD package:" + varPackageName + " /manifest " + path + @"\" + AppVManifest + " /overrideurl " + path + @"\" + SftFile + " /GLOBAL", "INFORMATION", 3);
            return "SUCCESS";
        }

        /// <summary>
        /// Removes a virtualised package in two sftmime calls, /UNPUBLISH and then /DELETE, reusing
        /// one ProcessStartInfo. The first call's exit code is not read; only the /DELETE result
        /// decides SUCCESS or FAIL, and only a failure writes a MIF.
        /// </summary>
        public static string RunAppVRM(string varPackageName, string iName)
        {
            ProcessStartInfo startinfo = new ProcessStartInfo("sftmime.exe");
            startinfo.UseShellExecute = false;
            startinfo.Verb = "runas";
            startinfo.Arguments = ReplaceVariables("/UNPUBLISH package:" + varPackageName);
            startinfo.WorkingDirectory = path;

            // Create the process info

            Process process = Process.Start(startinfo);
            process.WaitForExit();

            // These settings carry over from the first call; Arguments is the only value that
            // changes.
            startinfo.UseShellExecute = false;
            startinfo.Verb = "runas";
            startinfo.Arguments = ReplaceVariables("/DELETE package:" + varPackageName);
            startinfo.WorkingDirectory = path;

            process = Process.Start(startinfo);
            process.WaitForExit();
            ReturnCode = process.ExitCode;
            if (ReturnCode != 0)
            {
                LogError(iName + " Removal Failed Return Code = " + ReturnCode, "INFORMATION", 3);
                CreateStatusMIF(varPackageName, "FAIL", "ErrorCode: " + ReturnCode, iName);
                return "FAIL";
            }


            LogError(iName + " Removal Success /UNPUBLISH package:" + varPackageName, "INFORMATION", 3);
            return "SUCCESS";
        }

        /// <summary>
        /// Uninstalls an MSI product by ProductCode with msiexec /x, quietly and without reboot,
        /// logging under the given package name. It serves MSIRM steps, where Target is the
        /// ProductCode and the name is PackageName, and RunMSI's upgrade path, where the name is
        /// the installed ProductName. 0 and 3010 delete both the verbose log and the .sig. 1605
        /// also counts as success but deletes only the log, so an existing .sig survives. Any other
        /// code writes a FAIL MIF and keeps the log.
        /// </summary>
        public static string RunMSIRemoval(string varProductCode, string varPackageName, string iName)
        {

            ProcessStartInfo startinfo = new ProcessStartInfo("Msiexec.exe");
            startinfo.UseShellExecute = false;
            startinfo.Verb = "runas";
            // Traced for package App: /x {PRODUCT-CODE} /qn REBOOT=ReallySuppress /l*v
            // "C:\Windows\Logs\App_MSIEXEC.log".
            startinfo.Arguments = ReplaceVariables(" /x " + varProductCode + " /qn REBOOT=ReallySuppress /l*v " + '"' + System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + "_MSIEXEC.log" + '"');
            startinfo.WorkingDirectory = path;

            // Perform the removal

            Process process = Process.Start(startinfo);
            process.WaitForExit();

            // When RunMSI calls this before its own install, the install later overwrites this
            // value.
            ReturnCode = process.ExitCode;
       
            Console.WriteLine();
            // The colour is set back to white afterwards rather than reset to the console's
            // original colour.
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("Item: " + iName + "MSIExec Return Code:" + process.ExitCode);
            Console.ForegroundColor = ConsoleColor.White;

            switch (process.ExitCode)
            {
                // Success
                case 0:

                    Console.WriteLine("{0}", "Successful Removal ");
                    CreateStatusMIF(varPackageName, "SUCCESS", "Successful Removal", iName);

                    try
                    {
                        System.IO.File.Delete(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + "_MSIEXEC.log");
                        // If the first delete throws, the second is skipped. Exceptions from
                        // either delete are ignored and do not affect the result.
                        System.IO.File.Delete(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + ".sig");
                    }
                    catch
                    {
                    }

                    LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3);
                    return "SUCCESS";

                // Success Reboot Required
                case 3010:

                    Console.WriteLine("{0}", "Succesful Removal Reboot required");
                    CreateStatusMIF(varPackageName, "SUCCESS", "Successful Removal - Reboot Required", iName);

                    try
                    {
                        System.IO.File.Delete(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + "_MSIEXEC.log");
                        System.IO.File.Delete(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + ".sig");
                    }
                    catch
                    {
                    }

                    LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3);
                    return "SUCCESS";

                // Product Not Installed
                case 1605:

                    Console.WriteLine("{0}", "Successful Removal - Product Not Present");
                    CreateStatusMIF(varPackageName, "SUCCESS", "Successful Removal - Product Not Present", iName);


                    // Delete the Logs
                    try
                    {
                        System.IO.File.Delete(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + varPackageName + "_MSIEXEC.log");
                    }
                    catch
                    {
                    }

                    LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3);
                    return "SUCCESS";
            }
            // Failure 

            Console.WriteLine("{0}", "Error " + process.ExitCode);
            // The only log-file record of this failure comes from the status line CreateStatusMIF
            // writes through LogError.
            CreateStatusMIF(varPackageName, "FAIL", "ErrorCode: " + ReturnCode, iName);
            return "FAIL";
        }
        /// <summary>
        /// Runs a VBScript through cscript.exe with the script's quoted full path followed by Args.
        /// The exit code is judged against the comma-separated list in iArgs2 (the Args2
        /// attribute), as RunExe does. No existence check is made before starting cscript. An empty
        /// list matches no exit code, so Args2 must list at least the success code, for example 0.
        /// </summary>
        public static string RunVBS(string varVBSFile, string varSwitch, string iArgs2, string varPackageName, string iName)
        {
            ProcessStartInfo startinfo = new ProcessStartInfo("cscript.exe");
            startinfo.UseShellExecute = false;
            startinfo.Verb = "runas";
            // CheckReturnFullPath also recomputes the static path before this step uses it as the
            // working folder.
            startinfo.Arguments = ReplaceVariables('"' + CheckReturnFullPath(varVBSFile) + '"' + " " + varSwitch);
            startinfo.WorkingDirectory = path;

            // Create the process info
            Process process = Process.Start(startinfo);
            process.WaitForExit();

            ReturnCode = process.ExitCode;


            String[] AllowableCodes = iArgs2.Split(',');

            bool CodeMatched = false;
            // As in RunExe, this loop variable hides the static ReturnCode field only while the
            // loop runs.
            foreach (String ReturnCode in AllowableCodes)
            {
                if (process.ExitCode.ToString() == ReturnCode.Trim())
                {
                    CodeMatched = true;
                }
            }

            Console.WriteLine("Actual Exit Code = " + process.ExitCode.ToString());
            if (CodeMatched)
            {
                Console.WriteLine("{0}", "Successful Install");
                CreateStatusMIF(varPackageName, "SUCCESS", "Successful Install", iName);
                LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3);
                return "SUCCESS";
            }
            else
            {
                Console.WriteLine("{0}", "Error - Exit Code: " + process.ExitCode);
                ReturnCode = process.ExitCode;
                CreateStatusMIF(varPackageName, "FAIL", "Failed Install " + process.ExitCode, iName);
                LogError(iName + " Install Failed Return Code = " + ReturnCode, "INFORMATION", 3);
                return "FAIL";
            }
        }

        /// <summary>
        /// Runs a batch file as cmd.exe /C "&lt;full path&gt;" followed by Args, with the path from
        /// CheckReturnFullPath. Only exit code 0 is success; anything else, 3010 included, writes a
        /// FAIL MIF.
        /// </summary>
        public static string RunCMD(string varCMDFile, string varSwitch, string varPackageName, string iName)
        {
            ProcessStartInfo startinfo = new ProcessStartInfo("Cmd.exe");
            startinfo.UseShellExecute = false;
            startinfo.Verb = "runas";
            startinfo.Arguments = ReplaceVariables("/C " + '"' + CheckReturnFullPath(varCMDFile) + '"' + " " + varSwitch);
            startinfo.WorkingDirectory = path;

            // Create the process info
            Process process = Process.Start(startinfo);
            process.WaitForExit();

            ReturnCode = process.ExitCode;
 
            switch (process.ExitCode)
            {
                // Success
                case 0:

                    Console.WriteLine("{0}", "Successful Install");
                    CreateStatusMIF(varPackageName, "SUCCESS", "Successful Install", iName);
                    LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3);
                    return "SUCCESS";

            }
            // Failure 

            
            Console.WriteLine("{0}", "Error - Exit Code: " + process.ExitCode);
            LogError(iName + " Install Failed Return Code = " + ReturnCode, "INFORMATION", 3);
            CreateStatusMIF(varPackageName, "FAIL", "ErrorCode: " + ReturnCode, iName);
            return "FAIL";
        }
       
        /// <summary>
        /// Runs a PowerShell script by passing its quoted full path and Args to powershell.exe. No
        /// -ExecutionPolicy switch is added, so the policy in effect on the machine decides whether
        /// the script may run. Only exit code 0 is success.
        /// </summary>
        public static string RunPS1(string varPSFile, string varSwitch, string varPackageName, string iName)
        {
            ProcessStartInfo startinfo = new ProcessStartInfo("powershell.exe");
            startinfo.UseShellExecute = false;
            startinfo.Verb = "runas";
            startinfo.Arguments = ReplaceVariables('"' + CheckReturnFullPath(varPSFile) + '"' + " " + varSwitch);
            startinfo.WorkingDirectory = path;

            // Create the process info
            Process process = Process.Start(startinfo);
            process.WaitForExit();

            ReturnCode = process.ExitCode;

            switch (process.ExitCode)
            {
                // Success
                case 0:
                    // Success and failure each write two log lines: one specific to PowerShell,
                    // and one in the common format the other runners use.
                    LogError( iName + "Powershell Install Success Return Code = " + ReturnCode, "INFORMATION", 3); 
                    CreateStatusMIF(varPackageName, "SUCCESS", "Successful Install", iName);
                    LogError(iName + " Install Success Return Code = " + ReturnCode, "INFORMATION", 3); 
                    return "SUCCESS";
            }

            // Failure 

            LogError(iName + "Powershell Install Failure Return Code = " + ReturnCode, "ERROR", 3); 
            LogError(iName + " Install Failed Return Code = " + ReturnCode, "INFORMATION", 3);   
            CreateStatusMIF(varPackageName, "FAIL", "ErrorCode: " + ReturnCode, iName);
            return "FAIL";
        }

        public static bool VerifyFileHash(string FileRef)
        {
            return true;
        }

        /// <summary>
        /// Checks every file listed in Install.xml's Contents sections against its SHA-1 hash.
        /// Install.xml is read from the assembly's own folder rather than from path. Each File
        /// element's text is a name relative to that folder, and its Hash attribute holds the
        /// expected hex digest. The first missing or mismatching file returns false. No Contents
        /// section, or one without File elements, returns true, and a File element without a Hash
        /// attribute throws.
        /// </summary>
        public static bool VerifyAllFiles()
        {
            Console.WriteLine("*********************************");
            Console.WriteLine("File Contents Verification Begun");
            Console.WriteLine("");

            // Obtain directory of assembly run directory
            string runPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Replace(@"file:\", "");
           

            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by Install.xml are not
            // fetched.
            doc.XmlResolver = null;

            // Load the XML file
            doc.Load(runPath + '\\' + "Install.xml");

            // Get the root element  
            XmlNode root = doc.DocumentElement;

            // retrieve all the information from the root element  
            XmlNodeList sections = root.ChildNodes;
            for (int j = 0; j < sections.Count; j++)
            {
                // Retrieve the information from the current item (e.g. name)  
                if (sections[j].Name == "Contents")
                {
                    XmlNodeList ItemNodes = sections[j].ChildNodes;
                    // Only elements named File are checked; other children of Contents are passed
                    // over.
                    for (int k = 0; k < ItemNodes.Count; k++)
                        if (ItemNodes[k].Name == "File")
                        {

                            // Obtain file hashcode from Install.xml
                            string FileHash = ItemNodes[k].Attributes["Hash"].Value;
                            string FileRef = ItemNodes[k].InnerText;

                            Console.WriteLine("  validation: " + FileRef + " " + Upper(FileHash));
 
                            using (HashAlgorithm Hash = new SHA1Managed())
                            {
                                // Open the file to read from. 
                                if (System.IO.File.Exists(runPath + '\\' + FileRef))
                                {
                                    // The file is opened read-only and closed by the using block
                                    // once it has been hashed.
                                    using (Stream  fs = new FileStream(runPath + '\\' + FileRef, FileMode.Open, FileAccess.Read))
                                    {
                                        byte[] result = Hash.ComputeHash(fs);
                                        // BitConverter gives dash-separated uppercase pairs, so
                                        // bytes 0A FF print as 0A-FF. Removing the dashes gives
                                        // 0AFF, which is compared with the uppercased Hash
                                        // attribute, so the attribute may be written in either
                                        // case.
                                        string hashString = BitConverter.ToString(result);
                                        hashString = hashString.Replace("-", "");
            
                                        // Test if the existing file package is the sameas what is calculated
                                        if (hashString == Upper(FileHash))
                                        {
                                            Console.WriteLine("File Hash Confirmed: " + hashString);
                                        }
                                        else
                                        {
                                            Console.WriteLine("File Hash Fail: " + hashString);
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("Required File absent: " + runPath + '\\' + FileRef);
                                    return false;
                                }
                            }
                        }
                }


            }

            return true;
        }
        /// <summary>
        /// Asks the package database whether PackageName may run, using the connection string in
        /// HKLM\SOFTWARE\Launcher\ConnectionString. The first returned row whose Retired column
        /// converts to false gives true. Retired rows, and rows whose Retired value cannot be
        /// converted, are skipped. No rows, only retired rows, or any exception such as a failed
        /// connection all give false.
        /// </summary>
        public static bool VerifyPackageAllowed(string PackageName)
        {
            Console.WriteLine("Package Validity Testing");
            SqlConnection myConnection = new SqlConnection(Convert.ToString(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Launcher", "ConnectionString", "")));
            try
            {
                myConnection.Open();
                // build the SqlString
                SqlCommand myCommand = new SqlCommand("SELECT * FROM Applications WHERE Package = @PackageName", myConnection);
                // The parameter keeps the name out of the SQL text, so quotes inside a package
                // name cannot change the query.
                myCommand.Parameters.Add("@PackageName", SqlDbType.VarChar, 50).Value = PackageName;

                SqlDataReader myReader = myCommand.ExecuteReader();

                // Test each record returned from the query for the varian
                while (myReader.Read())
                {
                    Console.WriteLine("");
                    Console.WriteLine("Supported Package Confirmed");
                    Console.WriteLine(myReader["Package"]);
                    // Test retirement

                    try
                    {
                        Console.WriteLine("{0}", Convert.ToBoolean(myReader["Retired"]));
                        // Convert.ToBoolean accepts bit values and the strings True and False. A
                        // NULL column arrives as DBNull and raises InvalidCastException; other
                        // text raises FormatException. Both are caught below, and the loop moves
                        // to the next row.
                        if (Convert.ToBoolean(myReader["Retired"]) == false)
                        {
                            Console.WriteLine("Package Not Retired");
                            return true;
                        }
                        else
                        {
                            Console.WriteLine("Package Retired");
                        }
                    }
                    catch (FormatException)
                    {
                        Console.WriteLine("Package Format Status - Bad Format");
                    }
                    catch (InvalidCastException)
                    {
                        Console.WriteLine("Package Format Status - No Conversion");
                    }

                }
                // close the reader
                myReader.Close();

            }
            catch (Exception ex)
            {
                // Connection and query errors are printed to the console only, and the method then
                // returns false.
                Console.WriteLine(ex.ToString());
            }

         

            return false;
        }

        /// <summary>
        /// Checks the XML signature in FileName against a certificate from the machine's
        /// TrustedPublisher store, chosen by subject text. Whitespace is preserved because it is
        /// part of the signed content, and no resolver is set, so external content is not fetched.
        /// Only the first element named Signature is checked; a file without one hands null to
        /// LoadXml, which throws. With verifySignatureOnly set to true, CheckSignature verifies the
        /// signature alone and does not validate the certificate's chain or validity period.
        /// </summary>
        public static bool VerifyXmlFile(string FileName, string CertificateSubject)
        {
            // Check arguments.
            if (null == FileName)
                throw new ArgumentNullException("FileName");
            if (null == CertificateSubject)
                throw new ArgumentNullException("CertificateSubject");

            /* Load the certificate from the certificate store. */
            X509Certificate2 cert = GetCertificateBySubject(CertificateSubject);

            // Create a new XML document.
            FileStream fs = new FileStream(FileName,
                FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite);
            var doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            XmlTextReader reader = new XmlTextReader(fs);
            reader.XmlResolver = null;
            doc.Load(reader);

            // Create a new SignedXml object and pass it
            // the XML document class.
            SignedXml signedXml = new SignedXml(doc);

            // Retrieve the value of the "Signature" element in the XML document.
            XmlNodeList nodeList = doc.GetElementsByTagName("Signature");
            signedXml.LoadXml((XmlElement)nodeList[0]);
            return signedXml.CheckSignature(cert, true);
        }

        /// <summary>
        /// Returns the first certificate in the LocalMachine TrustedPublisher store whose Subject
        /// contains the given text at an index greater than zero. A match at the very start
        /// therefore does not count: for subject CN=Pkg Signing, the text Pkg is found at index 3
        /// and matches, while CN=Pkg is found at index 0 and does not. The search is
        /// case-sensitive. No match throws CryptographicException, and the finally block closes the
        /// store either way.
        /// </summary>
        public static X509Certificate2 GetCertificateBySubject(string CertificateSubject)
        {
            // Check arguments.
            if (null == CertificateSubject)
                throw new ArgumentNullException("CertificateSubject");

            X509Certificate2 certFound = null;
            X509Store store = new X509Store(StoreName.TrustedPublisher, StoreLocation.LocalMachine);
            try
            {
                // OpenExistingOnly throws rather than creating the store when it does not exist;
                // the finally block still runs Close.
                store.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Collection certs = store.Certificates;
                foreach (X509Certificate2 cert in certs)
                {
                    string Subject = cert.Subject;
                    int index = Subject.IndexOf(CertificateSubject);
                    if (index > 0)
                    {
                        certFound = cert;
                        break;
                    }
                }
                if (null == certFound)
                {
                    throw new CryptographicException("The certificate could not be found.");
                }
            }
            finally
            {
                store.Close();
            }
            return certFound;
        }

        /*******************************************************
        * 
        * The following is an early attempt at extracting PKI 
        * components
        * 
        *********************************************************/

        public static void VerifyDigiCert()
        {
            // Checks Install.xml beside the assembly against an RSA key held in a named key
            // container and prints the outcome. Every exception, including a missing Install.xml
            // or a wrong number of Signature elements, is caught and its message printed, so
            // nothing is returned or thrown.
            try
            {
                CspParameters cspParams = new CspParameters();
                // Naming a container makes the provider reuse the key stored under that name for
                // this account, or generate and store a new key pair there if none exists.
                cspParams.KeyContainerName = "XML_DSIG_RSA_KEY";
                RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(cspParams);

                // Create a new XML document.
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;

                // Preserve white space.
                xmlDocument.PreserveWhitespace = true;


                // The directory comes from the assembly's CodeBase URI, with any file:\ prefix
                // removed.
                string runPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Replace(@"file:\", "");

                
                // Load the passed XML file using it's name.
                xmlDocument.Load(runPath + '\\' + "Install.xml");

                // Verify the signature of the signed XML.
                Console.WriteLine("Verifying signature...");
                // VerifyXml throws for zero or several Signature elements, and the catch below
                // turns that into a printed message.
                bool result = VerifyXml(xmlDocument, rsaKey);

                // Display the results of the signature verification to 
                // the console.
                if (result)
                {
                    Console.WriteLine("The XML signature is valid.");
                }
                else
                {
                    Console.WriteLine("The XML signature is not valid.");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }


        // Verify the signature of an XML file against an asymmetric 
        // algorithm and return the result.
        public static Boolean VerifyXml(XmlDocument Doc, RSA Key)
        {

            // Check arguments.
            if (Doc == null)
                throw new ArgumentException("Doc");
            if (Key == null)
                throw new ArgumentException("Key");

            // GetElementsByTagName matches the qualified name, so a prefixed element such as
            // ds:Signature is not found and counts as no signature.
            Console.WriteLine("VerifyXML Object Creation");
            // Create a new SignedXml object and pass it
            // the XML document class.

            SignedXml signedXml = new SignedXml(Doc);

            // Find the "Signature" node and create a new
            // XmlNodeList object.
            XmlNodeList nodeList = Doc.GetElementsByTagName("Signature");

            // Throw an exception if no signature was found.
            if (nodeList.Count <= 0)
            {
                throw new CryptographicException("Verification failed: No Signature was found in the document.");
            }

            // Throw an exception if more than one signature was found.
            if (nodeList.Count >= 2)
            {
                throw new CryptographicException("Verification failed: More that one signature was found for the document.");
            }

            // Load the first <signature> node.
            signedXml.LoadXml((XmlElement)nodeList[0]);

            Console.WriteLine("XML Signature Loaded for Verification");
            Console.WriteLine("Key Being Used:");
            // Check the signature and return the result.
            return signedXml.CheckSignature(Key);
        }


        /************************************************************
        * 
        * 
        * MAIN UNIT
        * 
        * 
        * 
        ************************************************************/

        static int Main()
        {
            // The order matters. path must be set before anything builds file paths or expands
            // @PATH. Switches may end the process, for help or /TEMPLATE, before any logging. The
            // Logs folder must exist before msiexec and the log file write there.
            // DistributionPoint must be found before RunMSI builds SOURCELIST. Until
            // ParseInstallXML sets logFileName, LogError writes only to the console and the event
            // log.
            path = GetPath();
            GetStartupSwitches();
            CheckCreateLogDirectory();
            LogError("Launcher initialised", "INFORMATION", 3);
            QueryConfigMgrDelivery();
            int ioresult = ParseInstallXML();
            // Environment.Exit ends the process with ioresult as its exit code, so the return
            // below is never reached. The code is 0 after a clean run or when Install.xml is
            // missing, and otherwise the failing step's ReturnCode.
            System.Environment.Exit(ioresult);
     
            return ioresult;
        }

        /// <summary>
        /// Loads Install.xml from path and runs the Installer elements of every top-level section
        /// whose name matches the mode, in document order. Each element needs all seven attributes,
        /// or reading them throws. Type matching is case-sensitive, and an unknown Type is skipped
        /// without failing. The first FAIL sets Error; later items are only logged as ignored, and
        /// ReturnCode is returned. After a clean section the package logs are deleted, and the .sig
        /// is written in Install mode or deleted in Remove mode.
        /// </summary>
        public static int ParseInstallXML()
        {
            string status = "FAIL";
            bool Error = false;
            XmlDocument doc = new XmlDocument();
            // No resolver, so DTDs and external entities in Install.xml are not fetched.
            doc.XmlResolver = null;
            LogError("Loading InstallXML: " + path + '\\' + "Install.xml", "INFORMATION", 3); 

            // Check to determine if the install.xml exists
            if (System.IO.File.Exists(path + '\\' + "Install.xml") == true)
            {

                // Load the XML file
                doc.Load(path + '\\' + "Install.xml");

                // Get the root element  
                XmlNode root = doc.DocumentElement;

                // Retrieve the information from the current item (e.g. name)  
                PackageName = root.Attributes["Name"].Value;

                // Setting this turns on file logging in LogError. Lines logged earlier in the run,
                // such as start-up and cache probing, exist only on the console and in the event
                // log.
                logFileName = System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + PackageName + ".log";

                // retrieve all the information from the root element  
                XmlNodeList sections = root.ChildNodes;
                for (int j = 0; j < sections.Count; j++)
                {
                    // Retrieve the information from the current item (e.g. name)  
                    if (sections[j].Name.ToUpper() == varMODE.ToUpper())
                    {
                        XmlNodeList NodeItems = sections[j].ChildNodes;
                        for (int k = 0; k < NodeItems.Count; k++)
                        {
                            // Once a step has failed, the loop still visits every remaining node
                            // but runs nothing.
                            if (Error == false)
                            {
                                // Check the type of node to check if its an install or requries conditions to be checked
                                switch (NodeItems[k].Name)
                                {
                                    // Comment nodes, named #comment, and any other element names
                                    // fall to the default branch and are ignored.
                                    case "Installer":

                                        // This is an install request


                                        // Read all attributes
                                        string Name = NodeItems[k].Attributes["Name"].Value;   // Name used for logging of the install action
                                        string Type = NodeItems[k].Attributes["Type"].Value;   // Install Type eg: "MSI" or "EXE" etc
                                        string Target = NodeItems[k].Attributes["Target"].Value;   // Target file  eg: "z.msi" or "z,exe" etc
                                        string Args = NodeItems[k].Attributes["Args"].Value;   // Arguments to Setup file eg: "Transform.mst" or ""
                                        // Its meaning depends on Type: the allowed exit codes for
                                        // EXE and VBS, and extra msiexec switches for MSI. The
                                        // other types do not pass it on.
                                        string Args2 = NodeItems[k].Attributes["Args2"].Value;
                                        string Enc = NodeItems[k].Attributes["Enc"].Value;
                                        // An empty string means the step runs unconditionally.
                                        // CheckConditions describes the forms accepted.
                                        string Conditions = NodeItems[k].Attributes["Conditions"].Value;

                                        // Test to see if conditions are present - used for conditional install / removal

                                        if (CheckConditions(Conditions))
                                        {
                                            // Determine the Install Type

                                            LogError("Processing Install Type " + Type, "INFORMATION", 3); 
                                            Console.WriteLine(Type);

                                            switch (Type)
                                            {
                                                // RM - Remove and MSI
                                                case "MSIRM":

                                                    // For MSIRM, Target is the ProductCode itself,
                                                    // passed to msiexec /x, not a file name.
                                                    status = RunMSIRemoval(Target, PackageName, Name);

                                                    // Check for errors
                                                    if (status == "FAIL")
                                                    {
                                                        Error = true;
                                                    }

                                                    break;

                                                // EXE - Standard EXE Install
                                                case "EXE":

                                                    status = RunExe(Target, Args, PackageName, Args2, Name);

                                                    // Check for errors
                                                    if (status == "FAIL")
                                                    {
                                                        Error = true;
                                                    }

                                                    break;

                                                // APPV  - Application Virtualisation Package
                                                case "APPV":

                                                    // Target is the manifest file and Args is the SFT
                                                    // file, both relative to path.
                                                    status = RunAppV(Target, Args, PackageName, Name);

                                                    // Check for errors
                                                    if (status == "FAIL")
                                                    {
                                                        Error = true;
                                                    }

                                                    break;

                                                // APPVRM  - Application Virtualisation Package Removal
                                                case "APPVRM":

                                                    // The package to remove is identified by PackageName
                                                    // alone.
                                                    status = RunAppVRM(PackageName, Name);

                                                    // Check for errors
                                                    if (status == "FAIL")
                                                    {
                                                        Error = true;
                                                    }

                                                    break;

                                                // MSI - Microsoft MSI Package
                                                case "MSI":

                                                    // MSI, MSU and MSP targets get path prefixed here,
                                                    // so they must be relative names. EXE, CMD, PS1 and
                                                    // VBS targets are resolved inside their runners
                                                    // instead.
                                                    status = RunMSI(path + '\\' + Target, Args, Args2, PackageName, Name);

                                                    // Check for errors
                                                    if (status == "FAIL")
                                                    {
                                                        Error = true;
                                                    }

                                                    break;

                                                // MSU - Microsoft Update Package
                                                case "MSU":

                                                    status = RunMSU(path + '\\' + Target, Name);

                                                    // Check for errors
                                                    if (status == "FAIL")
                                                    {
                                                        Error = true;
                                                    }

                                                    break;

                                                // MSP - Microsoft Patch Package
                                                case "MSP":

                                                    status = RunMSP(path + '\\' + Target, Name);

                                                    // Check for errors
                                                    if (status == "FAIL")
                                                    {
                                                        Error = true;
                                                    }

                                                    break;

                                                // CMD - Batch File Package
                                                case "CMD":

                                                    status = RunCMD(Target, Args, PackageName, Name);

                                                    // Check for errors
                                                    if (status == "FAIL")
                                                    {
                                                        Error = true;
                                                    }

                                                    break;

                                                // PS1 - Powershell csript Package
                                                case "PS1":

                                                    status = RunPS1(Target, Args, PackageName, Name);

                                                    // Check for errors
                                                    if (status == "FAIL")
                                                    {
                                                        Error = true;
                                                    }

                                                    break;

                                                // VBS - VBS Scrupt Package
                                                case "VBS":

                                                    status = RunVBS(Target, Args, Args2, PackageName, Name);

                                                    // Check for errors
                                                    if (status == "FAIL")
                                                    {
                                                        Error = true;
                                                    }

                                                    break;

                                                // An unrecognised Type leaves status and Error
                                                // untouched, so the step is skipped without failing
                                                // the package.
                                                default:
                                                    break;

                                            }
                                        }
                                        break;
                                    default:
                                        // This is where unknown requests should be handled (e.g. conditions not readable or supported)
                                        break;
                                }
                                }
                            else
                            {
                                // Logged with event ID 1 for each node passed over after a
                                // failure.
                                LogError(iName + " Processing ignored due to previous item failure ", "INFORMATION", 1);
                            }
                        }

                        // Do Cleanups only if there were no errors encountered
                        if (Error == false)
                        {
                            // Package cleanups (e.g. logs etc)
                            System.IO.File.Delete(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + PackageName + "_MSIEXEC.log");
                            // File.Delete does not throw when a file is absent, so every log is
                            // deleted whether or not the matching runner ran. Deleting the package
                            // .log removes the record of this successful run.
                            System.IO.File.Delete(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + PackageName + "_MSU.log");
                            System.IO.File.Delete(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + PackageName + ".log");
                            // An exact comparison is enough here because varMODE is only ever set
                            // to Install or Remove.
                            if (varMODE == "Install")
                                System.IO.File.WriteAllText(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + PackageName + @".sig", Environment.UserName + " " + System.DateTime.Today);
                            else
                                System.IO.File.Delete(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\" + PackageName + @".sig");
                        }
                        else
                        {
                            LogError(iName + " Package Install Failed Return Code = " + ReturnCode, "ERROR", 1);
                           // Returning here skips any later matching sections as well as the
                           // cleanup, so the logs stay in place.
                           return ReturnCode;
                        }

                        
                    }
                }

            }
            // Notify if the install.xml file does not exist
            else
            {
                LogError(@"""" + path + '\\' + "Install.xml" + @"""" + " does not exist", "ERROR", 1); 
            }

                return 0;
        }

        /// <summary>
        /// An empty name counts as existing, so optional inputs such as an absent transform pass.
        /// Otherwise a missing file is reported on the console and false is returned.
        /// </summary>
        private static bool confirmFileExists(string varFilename)
        {
            if (varFilename.Length == 0)
            {
                return true;
            }
            else
            {
                if (System.IO.File.Exists(varFilename) == true)
                {
                    return true;
                }
                else
                {
                    Console.WriteLine("File not Found: " + varFilename);
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes a starter Install.xml into path, overwriting any existing one. It shows the
        /// layout ParseInstallXML reads: a Package root with a Name attribute, and Install and
        /// Remove sections holding Installer elements. ParseInstallXML acts only on the section
        /// named after the mode, so the Properties and Dependencies sections are not read by it.
        /// </summary>
        public static void CreateBlankTemplate()
        {
            Console.WriteLine("Blank Template Path = " + path);

            TextWriter fs = new StreamWriter(path + @"\Install.xml");
            fs.WriteLine("<?xml version=" + '"' + "1.0" + '"' + " encoding=" + '"' + "utf-8" + '"' + " standalone=" + '"' + "yes" + '"' + "?>");
            // This Name becomes PackageName and so the base name of the log, .sig and .mif files.
            fs.WriteLine("<Package Name=" + '"' + "My_PackageName" + '"' + ">");
            fs.WriteLine("  <Properties>");
            fs.WriteLine("    <Description>eg. Utility used for ... </Description>");
            fs.WriteLine("    <Owner>eg. username@domain.com</Owner>");
            fs.WriteLine("    <Icon></Icon>");
            fs.WriteLine("    <Publisher>Manufacturer</Publisher>");
            fs.WriteLine("    <Version>eg 1.0</Version>");
            fs.WriteLine("  </Properties>");
            fs.WriteLine("");
            fs.WriteLine("  <Dependencies>");
            fs.WriteLine("     <PreReq>eg PackageName_09.00_64a</PreReq>");
            fs.WriteLine("  </Dependencies>");
            fs.WriteLine("");
            fs.WriteLine("  <Install>");
            // Every attribute is written, even the empty ones, because ParseInstallXML reads all
            // seven and throws on a missing one.
            fs.WriteLine("     <Installer Name=" + '"' + "MSI" + '"' + " Type=" + '"' + "MSI" + '"' + " Target=" + '"' + "Setup.Msi" + '"' + " Args=" + '"' + "eg TRANSFORM.mst" + '"' + " Args2=" + '"' + '"' + " Enc=" + '"' + "False" + '"' + " Conditions=" + '"' + '"' + " />");
            fs.WriteLine("  </Install>");
            fs.WriteLine("");
            fs.WriteLine("  <Remove>");
            fs.WriteLine("     <Installer Name=" + '"' + "NewInstaller" + '"' + " Type=" + '"' + "MSIRM" + '"' + " Target=" + '"' + "{PRODUCT-CODE-0000-0000-85C245210F94}" + '"' + " Args=" + '"' + '"' + " Args2=" + '"' + '"' + " Enc=" + '"' + "False" + '"' + " Conditions=" + '"' + '"' + " />");
            fs.WriteLine("  </Remove>");
            fs.WriteLine("");
            fs.WriteLine("</Package>");
            fs.WriteLine("");
            // Close the file.
            fs.Close();
        }

        /// <summary>
        /// Flushing after each line keeps the file current even if the process stops before the
        /// writer is disposed.
        /// </summary>
        public static void Log(string logMessage, TextWriter writer)
        {
            writer.WriteLine(logMessage);
            writer.Flush();
        }
        /// <summary>
        /// Echoes each line of the reader to the console until ReadLine returns null, then closes
        /// the reader.
        /// </summary>
        public static void DumpLog(StreamReader reader)
        {
            String line;
            while ((line = reader.ReadLine()) != null)
            {
                System.Console.WriteLine(line);
            }
            reader.Close();
        }

        /// <summary>
        /// Creates %WinDir%\Logs when it is absent. msiexec, wusa, the package log and the .sig
        /// files all write there.
        /// </summary>
        public static void CheckCreateLogDirectory()
        {
            // Determine whether the directory exists.
            if (!Directory.Exists(Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\"))
            {
                Directory.CreateDirectory(Environment.ExpandEnvironmentVariables("%WinDir%") + @"\Logs\");
            }

        }

        // Obtains the current running path, converts to lowercase for consistency
        public static string GetPath()
        {

            // Obtain directory of assembly run directory
            path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Replace(@"file:\", "");
           

            // Modify path if UNC file 
            if (path.IndexOf(":\\") != 1)
             {
                 // A path without a drive letter at index 1 is treated as a share path and given a
                 // leading \\, so server\share\pkg becomes \\server\share\pkg.
                 Console.WriteLine("UNC Path");
                 Console.WriteLine("Index Of=" + path.IndexOf(@":\"));
                 path = @"\\" + path;
                 // Lowercasing gives QueryConfigMgrDelivery a fixed case to search for in the
                 // lowercased transfer log.
                 return path.ToLower();
             }

            return path.ToLower();
        }

        /// <summary>
        /// When the launcher's folder lies under the client cache folder, this scans
        /// DataTransferService.log for lines that mention that folder and extracts the download
        /// source into DistributionPoint. Every line is read, so the last matching line wins. The
        /// log is opened with FileShare.ReadWrite so it can be read while another process keeps
        /// writing to it. Errors while parsing a line or reading the file are logged and swallowed,
        /// and a missing log raises an IOException, which is logged too.
        /// </summary>
        private static void QueryConfigMgrDelivery()
        {
            // The cache folder is built from the folder GetSystemDirectory returns. path is
            // already lowercase, so the cache path is lowercased for the comparison below.
            string sFile = GetSystemDirectory() + @"\CCM\Cache";

            LogError("Cache = " + sFile, "INFORMATION", 3); 

            // If path includes SCCM cache description then query the DataTransferService log
            if (path.IndexOf(sFile.ToLower()) >= 0)
            {
                LogError("SCCM Local Cache Initiated", "INFORMATION", 3); 
                LogError("Config Manager Delivery: " + path, "INFORMATION", 3);

                try
                {
                    String line;
                    using (FileStream fs = new FileStream(GetSystemDirectory() + @"\CCM\Logs\DataTransferService.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (StreamReader reader = new StreamReader(fs))
                    {
                        if (fs.CanRead == true)
                        {
                            LogError("Parsing " + GetSystemDirectory() + @"\CCM\Logs\DataTransferService.log", "INFORMATION", 3); 
                            LogError("StreamReader Handle Created", "INFORMATION", 3); 

                            // Now read all the lines of the file
                            try
                            {
                                while ((line = reader.ReadLine()) != null)
                                {

                                    line = line.ToLower();
                                    // Look for [CreateDownloadRequest::InitializeInternal]  request 
                                    if (line.IndexOf(path.ToLower()) >= 0)
                                    {
                                        LogError("Found Path in Line: " + path, "INFORMATION", 3);

                                        // Traced for a line of the form "created to download from
                                        // 'S' to '<path>'", where S is the source: tag1 is where
                                        // the 24-character phrase starts, so tag1 + 26 skips the
                                        // phrase, a space and the opening quote and lands on S.
                                        // The length tag2 - (tag1 + 27) is S's length plus one, so
                                        // the substring is S followed by its closing quote.
                                        int tag1 = line.IndexOf("created to download from");
                                        int tag2 = line.IndexOf("to '" + path);

                                        LogError("Searching for Directory String", "INFORMATION", 3); 

                                        try
                                        {
                                            string DPEffective = line.Substring(tag1 + 26, tag2 - (tag1 + 27));

                                            // Continuing the trace: for an http: source whose
                                            // remainder is //host/pkg, removing http: and the
                                            // quote leaves //host/pkg, and flipping the slashes
                                            // gives \\host\pkg, which is then passed as
                                            // SOURCELIST.
                                            DPEffective = DPEffective.Replace("http:", "");
                                            DPEffective = DPEffective.Replace("'", "");
                                            DPEffective = DPEffective.Replace("/", @"\");
                                            DPEffective = DPEffective.Trim();

                                            // Store the Global DistributionPoint variable
                                            DistributionPoint = DPEffective;

                                            LogError("DistibutionPoint = " + DPEffective, "INFORMATION", 3); 
                                        }
                                        catch (Exception ex)
                                        {
                                            LogError("Fatal Error Parsing within Config Manager Log: " + ex.ToString(), "ERROR", 1); 
                                        }

                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogError("Fatal Error attempting to read the Config Manager Log: " + ex.ToString(), "ERROR", 1); 
                            }

                            // close the handle

                            fs.Close();
                        }
                        else
                        {
                            LogError(GetSystemDirectory() + @"\CCM\Logs\DataTransferService.log Unreadable", "ERROR", 1); 
                        }
                    }

                }
                catch (IOException e)
                {
                    LogError("IO caught " + e.ToString(), "INFORMATION", 1); 
                }




            }

            else
            {
                // The number logged is the IndexOf result, -1 here, since the path lies outside
                // the cache folder.
                LogError("Installer external to SCCM cache " + path.IndexOf(sFile), "INFORMATION", 1); 
            }

            return;

        }

        /// <summary>
        /// Reads the ProductCode property from the package's Property table with an MSI SQL query
        /// on a read-only database. GetString(1) takes the first field, because MSI record fields
        /// are numbered from 1. RunMSI passes the result through packguid to find the installed
        /// copy.
        /// </summary>
        public static string MSIGetProductCode(string varMSIFile)
        {
            Database db = new Database(varMSIFile, Database.OpenMode.ReadOnly);

            View qryProperty = new View(db, "select `Value` from `Property` where `Property`='ProductCode'");
            qryProperty.Execute();

            Record rcdProperty = qryProperty.Fetch();
            string retval = rcdProperty.GetString(1);

            return retval;
        }

        /// <summary>
        /// Same query for ProductVersion, which RunMSI splits on dots and compares field by field
        /// with the installed version.
        /// </summary>
        public static string MSIGetProductVersion(string varMSIFile)
        {
            Database db = new Database(varMSIFile, Database.OpenMode.ReadOnly);

            View qryProperty = new View(db, "select `Value` from `Property` where `Property`='ProductVersion'");
            qryProperty.Execute();

            Record rcdProperty = qryProperty.Fetch();
            string retval = rcdProperty.GetString(1);

            return retval;
        }

        /// <summary>
        /// Writes %WinDir%\&lt;package&gt;.mif in the DMTF MIF text format: a ComponentID group
        /// with the package name and the current time, and an InstallStatus group with SUCCESS or
        /// FAIL and a description. Any existing file is deleted first because the file is opened
        /// with CreateNew, which fails when the file exists. Each call therefore replaces the
        /// previous status, so after a multi-step run the file reflects the last call made.
        /// </summary>
        public static void CreateStatusMIF(string varPackageName, string varStatus, string varResult, string iName )
        {
            StreamWriter writer = null;

            if (System.IO.File.Exists(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\" + varPackageName + @".mif") == true)
            {
                System.IO.File.Delete(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\" + varPackageName + @".mif");
            }

            FileStream fLog = System.IO.File.Open(System.Environment.ExpandEnvironmentVariables("%WinDir%") + @"\" + varPackageName + @".mif", FileMode.CreateNew, FileAccess.Write);
            // Every status change is also logged as an INFORMATION event before the MIF text is
            // written.
            LogError(varPackageName + " status = " + varStatus + " Result = " + varResult, "INFORMATION", 3); 
            writer = new StreamWriter(fLog, Encoding.UTF8);
            writer.WriteLine("START COMPONENT");
            writer.WriteLine("NAME = " + '"' + "WORKSTATION" + '"');
            writer.WriteLine("  START GROUP");
            writer.WriteLine("NAME = " + '"' + "ComponentID" + '"');
            writer.WriteLine("    ID = 1");
            writer.WriteLine("    CLASS = " + '"' + "DMTF|ComponentID|1.0" + '"');
            writer.WriteLine("    START ATTRIBUTE");
            writer.WriteLine("      NAME = " + '"' + "Product" + '"');
            writer.WriteLine("      ID = 2");
            writer.WriteLine("      ACCESS = READ-ONLY");
            writer.WriteLine("      STORAGE = SPECIFIC");
            writer.WriteLine("      TYPE = STRING(64)");
            writer.WriteLine("      VALUE = " + '"' + varPackageName + '"');
            writer.WriteLine("    END ATTRIBUTE");
            writer.WriteLine("    START ATTRIBUTE");
            writer.WriteLine("      NAME = " + '"' + "Installation" + '"');
            writer.WriteLine("      ID = 6");
            writer.WriteLine("      ACCESS = READ-ONLY");
            writer.WriteLine("      STORAGE = SPECIFIC");
            writer.WriteLine("      TYPE = STRING(64)");
            // {0:G} gives the current culture's short date and long time.
            writer.WriteLine("      VALUE = " + '"' + string.Format("{0:G}", DateTime.Now) + '"');
            writer.WriteLine("    END ATTRIBUTE");
            writer.WriteLine("  END GROUP");

            writer.WriteLine("  START GROUP");
            writer.WriteLine("    NAME = " + '"' + "InstallStatus" + '"');
            writer.WriteLine("    ID = 2");
            writer.WriteLine("    CLASS = " + '"' + "MICROSOFT|JOBSTATUS|1.0" + '"');
            writer.WriteLine("    START ATTRIBUTE");
            writer.WriteLine("      NAME = " + '"' + "Status" + '"');
            writer.WriteLine("      ID = 1");
            writer.WriteLine("      ACCESS = READ-ONLY");
            writer.WriteLine("      STORAGE = SPECIFIC");
            writer.WriteLine("      TYPE = STRING(32)");
            writer.WriteLine("      VALUE = " + '"' + varStatus + '"');
            writer.WriteLine("    END ATTRIBUTE");
            writer.WriteLine("    START ATTRIBUTE");
            writer.WriteLine("      NAME = " + '"' + "Description" + '"');
            writer.WriteLine("      ID = 2");
            writer.WriteLine("      ACCESS = READ-ONLY");
            writer.WriteLine("      STORAGE = SPECIFIC");
            writer.WriteLine("      TYPE = STRING(128)");
            // Traced: result Successful Install from step A1 gives the description Successful
            // Install - process: A1.
            writer.WriteLine("      VALUE = " + '"' + varResult + " - process: " + iName + '"');
            writer.WriteLine("    END ATTRIBUTE");
            writer.WriteLine("  END GROUP");
            writer.WriteLine("END COMPONENT");
            writer.WriteLine("");

            writer.Close();
        }
        /// <summary>
        /// Reports one event to up to three places: always the console and the Application event
        /// log under source Launcher, and the package log file once logFileName is set. varType
        /// picks the event entry type and the trace type number: ERROR gives Error and 3, WARNING
        /// gives Warning and 2, anything else gives Information and 1. EventID is passed straight
        /// through as the event ID.
        /// </summary>
        public static void LogError(string varEvent, string varType, int EventID)
        {

            // Creating an event source requires administrative rights, and SourceExists can itself
            // throw for an ordinary account because it searches all event logs, so these calls
            // expect an elevated launcher.
            if (!EventLog.SourceExists("Launcher"))
            {
                EventLog.CreateEventSource("Launcher", "Application");
            }

            Console.WriteLine(varEvent);

            if (logFileName != "")
            {

                // AppendText creates the file when needed, and the using block closes it after
                // each event, so the file is never held open between calls.
                using (StreamWriter w = System.IO.File.AppendText(logFileName))
                {

                    DateTime today = System.DateTime.Now;

                    // Decide the error type and if its an error use an EventLog 'Error' event
                    switch (varType)
                    {
                        // Logical Error
                        case "ERROR":

                            EventLog.WriteEntry("Launcher", varEvent, EventLogEntryType.Error, EventID);
                            // Error and warning lines carry the current ReturnCode; information
                            // lines do not.
                            Log(TraceFormat(today + " ***   " + iName + varEvent + " Return Code = " + ReturnCode, "3", "0", "Launcher.exe"), w);
                            break;

                        // Warning
                        case "WARNING":
                            EventLog.WriteEntry("Launcher", varEvent, EventLogEntryType.Warning, EventID);
                            Log(TraceFormat(today + " ***   " + iName + varEvent + " Return Code = " + ReturnCode, "2", "0", "Launcher.exe"), w);
                            break;

                        // All Other
                        default:
                            EventLog.WriteEntry("Launcher", varEvent, EventLogEntryType.Information, EventID);
                            Log(TraceFormat(today + " ***   " + iName + varEvent, "1", "0", "Launcher.exe"), w);
                            break;

                    }


                }
            }
        }
        /// <summary>
        /// Decides whether an Installer step runs. Empty conditions mean yes. Otherwise tokens and
        /// quotes are expanded and the first matching form applies: [ARP]= is true if some
        /// uninstall entry's DisplayName equals the name, [ARP]&lt;&gt; is true if none does,
        /// a&lt;&gt;b is true if the sides differ, and a=b is true if they are equal. Text without
        /// an operator is true. The plain forms split at the operator without trimming, so spaces
        /// count.
        /// </summary>
        public static bool CheckConditions(string Conditions)
        {
            if (Conditions == "")
            {
                LogError("No Conditional Logic Exists ", "INFORMATION", 3); 
                return true;
            }
            else
            {
                Console.WriteLine(Conditions);
                Conditions = ReplaceVariables(Conditions);

                // This is a positive installer that is checking if the Installed Application is installed

                if (Conditions.Contains("[ARP]="))
                {
                    string[] tempPas = Conditions.Split('=');
                    // Traced: [ARP]='My App' becomes [ARP]="My App" after expansion, splits at =
                    // into [ARP] and "My App", and loses its quotes and outer spaces to give My
                    // App. Only the text up to a second = is kept.
                    string DesiredApp = tempPas[1].Replace("'", "").Replace("\"", "");
                    DesiredApp = DesiredApp.Trim();
                    Console.WriteLine("DesiredApp = '" + DesiredApp + "'");
                    string DisplayName = "";


                    string registry_key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                    // The native uninstall list is searched first. Names compare
                    // case-insensitively and must match in full, so My App does not match My App
                    // 2.0.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registry_key))
                    {

                        // Get A list of key names
                        string[] SubKeys = key.GetSubKeyNames();

                        foreach (string subkey_name in SubKeys)
                        {
                            try
                            {
                                using (RegistryKey subkey = key.OpenSubKey(subkey_name))
                                {
                                    // For an entry without a DisplayName, GetValue returns null;
                                    // the NullReferenceException from ToString is swallowed and
                                    // the entry skipped.
                                    DisplayName = subkey.GetValue("DisplayName").ToString();
                                    Console.WriteLine(" '" + DisplayName + "'");
                                    if (DesiredApp.ToUpper() == DisplayName.ToUpper())
                                    {
                                        LogError("Positive Logic Conditions = " + DesiredApp + " Is Installed", "INFORMATION", 3); 
                                        return true;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }



                    // it's a 32-bit application running on a 64-bit machine
                    registry_key = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registry_key))

                    {
                        // The extra try covers a machine without a Wow6432Node key. OpenSubKey
                        // then returns null and GetSubKeyNames throws, which ends this search with
                        // no match.
                        try
                        {
                            // Get A list of key names
                            string[] SubKeys = key.GetSubKeyNames();

                            foreach (string subkey_name in SubKeys)
                            {
                                try
                                {
                                    using (RegistryKey subkey = key.OpenSubKey(subkey_name))
                                    {
                                        DisplayName = subkey.GetValue("DisplayName").ToString();
                                        if (DesiredApp.ToUpper() == DisplayName.ToUpper())
                                        {
                                            LogError("Positive Logic Conditions = " + DesiredApp + " Is Installed", "INFORMATION", 3); 
                                            return true;
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    // The name was found in neither list, so the step does not run.
                    return false;


                }

                if (Conditions.Contains("[ARP]<>"))
                {
                    // Splitting at > works because [ARP]<> puts > right before the name:
                    // [ARP]<>'Old App' gives [ARP]< and "Old App".
                    string[] tempPas = Conditions.Split('>');
                    string DisplayName = "";
                    string DesiredApp = tempPas[1].Replace("'", "").Replace("\"", "");
                    DesiredApp = DesiredApp.Trim();
                    Console.WriteLine("DesiredApp = '" + DesiredApp + "'");

                    string registry_key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registry_key))
                    {


                        // Get A list of key names
                        string[] SubKeys = key.GetSubKeyNames();

                        foreach (string subkey_name in SubKeys)
                        {
                            try
                            {
                                using (RegistryKey subkey = key.OpenSubKey(subkey_name))
                                {
                                    DisplayName = subkey.GetValue("DisplayName").ToString();
                                    Console.WriteLine(" '" + DisplayName + "'");
                                    if (DesiredApp.ToUpper() == DisplayName.ToUpper())
                                    {
                                        LogError("Positive Logic Conditions = " + DesiredApp + " Is Installed", "INFORMATION", 3); 
                                        // Here a match returns false, so the step does not run.
                                        // The log text is shared with the [ARP]= case.
                                        return false;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }

                    // it's a 32-bit application running on a 64-bit machine
                    registry_key = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registry_key))

                    {
                        try
                        {
                            // Get A list of key names
                            string[] SubKeys = key.GetSubKeyNames();

                            foreach (string subkey_name in SubKeys)
                            {
                                try
                                {
                                    using (RegistryKey subkey = key.OpenSubKey(subkey_name))
                                    {
                                        DisplayName = subkey.GetValue("DisplayName").ToString();
                                        if (DesiredApp.ToUpper() == DisplayName.ToUpper())
                                        {
                                            LogError("Positive Logic Conditions = " + DesiredApp + " Is Installed", "INFORMATION", 3); 
                                            return false;
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    // The name is absent from both lists, so the step runs.
                    return true;
                }


                if (Conditions.Contains("<>"))
                {
                    // Rewriting <> as = lets a single split serve both sides. Traced:
                    // @OSYSTEM<>Windows 7 on a Windows 10 machine becomes Windows 10=Windows 7;
                    // the sides differ, so the step runs.
                    Conditions = Conditions.Replace("<>", "=");
                    string[] tempDeci = Conditions.Split('=');

                    if (tempDeci[0] != tempDeci[1])
                    {
                        LogError("Positive Logic Conditions = " + tempDeci[0], "INFORMATION", 3); 
                        return true;
                    }
                    else
                    {
                        LogError("Negative Logic Conditions = " + tempDeci[0], "INFORMATION", 3); 
                        return false;
                    }
                }

                if (Conditions.Contains("="))
                {
                    string[] tempDeci = Conditions.Split('=');

                    // The comparison is exact and case-sensitive. Traced: @CPUArch=AMD64 on a
                    // 64-bit launcher becomes AMD64=AMD64, so the step runs. With spaces around
                    // the =, each side keeps its space and they no longer match.
                    if (tempDeci[0] == tempDeci[1])
                    {
                        LogError("Positive Logic Conditions = " + tempDeci[0], "INFORMATION", 3); 
                        return true;
                    }
                    else
                    {
                        LogError("Negative Logic Conditions = " + tempDeci[0], "INFORMATION", 3); 
                        return false;
                    }
                }

                // No recognised operator, so the step runs.
                return true;
            }
        }
        /// <summary>
        /// Reports whether Windows has file rename operations queued for the next restart, by
        /// reading PendingFileRenameOperations under Session Manager. The value is a multi-string.
        /// When it is absent, GetValue returns null, the as-cast yields null, and the method
        /// returns false. An empty list also gives false.
        /// </summary>
        public static bool CheckFileRenamePending()
        {
            RegistryKey Sessions = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Session Manager");
            object PendingFileRenameOperations = Sessions.GetValue("PendingFileRenameOperations");

            String[] PendingFileRenameOperationsArray = PendingFileRenameOperations as string[];
            if (PendingFileRenameOperationsArray != null)
            {

                if (PendingFileRenameOperationsArray.Length == 0)
                {
                    return false;
                }
                 return true;
 
            }
            return false;
        }
        public static string CheckReturnFullPath(string varEXEfile)
        {
                string ExeFullPath="";

                // Obtain directory of assembly run directory
                path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Replace(@"file:\", "");
               

                // Modify path if UNC file 
                if ((path.IndexOf(":\\") != 1))
                {
                    path = @"\\" + path;
                }

                path = path.ToLower();

                // If the file is specified as with priority for replacement variables, replace them first
                varEXEfile = ReplaceVariables(varEXEfile);

                // Check if file is a fully path'd specification    
                // either as a networkpath or with a drive letter 
                if (varEXEfile.IndexOf(":\\") == 1)
                {
                    ExeFullPath = varEXEfile;
                }
                else
                {
                    ExeFullPath = path + '\\' + varEXEfile;
                }

            return ExeFullPath;
        }
        // Simple Returns an array containing the 3 major, minor, micro versions as extracted from the registry
        public static int[] versionfromreg(string stringversion)
        {
            // A Product version is presented in the registry as a 32bit hex code 
            int IntVersion = (Convert.ToInt32(stringversion));
            // The registry value arrives as decimal text. Formatting it as hexadecimal exposes the
            // packed fields: the top byte is major, the next byte is minor, and the low 16 bits
            // are the build.
            string HexVersion = IntVersion.ToString("X");

            // Sometimes the integer version will drop leading 0s which breaks our parsing of this section
            while (HexVersion.Length < 8)
            {
                // Traced: 16908291 formats as 1020003, which has seven digits, and one pad gives
                // 01020003.
                HexVersion = "0" + HexVersion;
            }

            int[] ReturnVersion = new int[3];
            ReturnVersion[0] = int.Parse(HexVersion.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            ReturnVersion[1] = int.Parse(HexVersion.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            // Continuing the trace: 01, 02 and 0003 give 1, 2 and 3.
            ReturnVersion[2] = int.Parse(HexVersion.Substring(4, 4), System.Globalization.NumberStyles.HexNumber);

            return ReturnVersion;



        }
        public static string BaseDecode(string packageguid)
        {
            // Replace spaces with nothing
            packageguid = packageguid.Replace(" ", "");
            // Remove the '-' characters
            packageguid = packageguid.Replace("-", "");

            //Split every 5 chars as an array
            string[] Splitsections = { packageguid.Substring(1, 5), packageguid.Substring(6, 5), packageguid.Substring(11, 5), packageguid.Substring(16, 5) };

            // Display each set of 5 chars
            foreach (string section in Splitsections)
            {
                Console.WriteLine(" " + section);
            }
            return null;
        }
        /// <summary>
        /// Converts a braced ProductCode into the packed form the Installer uses as its registry
        /// key name. The first three groups are reversed whole, and the remaining sixteen hex
        /// digits are reversed in pairs. The input must start with {, because indexing begins at 1
        /// and reaches index 32. Traced: {12345678-ABCD-EF01-2345-6789ABCDEF01} gives 87654321,
        /// DCBA, 10FE and 32547698BADCFE10, run together as 87654321DCBA10FE32547698BADCFE10.
        /// </summary>
        public static string packguid(string packageguid)
        {
            string newguid = "";
            packageguid = packageguid.ToUpper();

            // Replace spaces with nothing
            packageguid = packageguid.Replace(" ", "");
            // Remove the '-' characters
            packageguid = packageguid.Replace("-", "");

            // Create new GUID
            newguid = StringHelper.ReverseString(packageguid.Substring(1, 8));
            newguid = newguid + StringHelper.ReverseString(packageguid.Substring(9, 4));
            newguid = newguid + StringHelper.ReverseString(packageguid.Substring(13, 4));
            newguid = newguid + StringHelper.ReverseString(packageguid.Substring(17, 2));
            newguid = newguid + StringHelper.ReverseString(packageguid.Substring(19, 2));
            newguid = newguid + StringHelper.ReverseString(packageguid.Substring(21, 2));
            newguid = newguid + StringHelper.ReverseString(packageguid.Substring(23, 2));
            newguid = newguid + StringHelper.ReverseString(packageguid.Substring(25, 2));
            newguid = newguid + StringHelper.ReverseString(packageguid.Substring(27, 2));
            newguid = newguid + StringHelper.ReverseString(packageguid.Substring(29, 2));
            newguid = newguid + StringHelper.ReverseString(packageguid.Substring(31, 2));


            return newguid;
        }

        /// <summary>
        /// Formats a log-file line in the &lt;![LOG[text]LOG]!&gt; layout, followed by time, date,
        /// component, context, type and thread attributes. LogError passes 1, 2 or 3 as the type
        /// and 0 as the thread. Numbers are not zero-padded, so 09:05:03 prints as 9:5:3, and the
        /// date is month-day-year. The UTC offset is written in minutes after a plus sign, so a
        /// zone ten hours ahead gives +600.
        /// </summary>
        public static string TraceFormat(string Text, string ErrorLevel, string ProcessID, string Component)
        {
            DateTime t1 = System.DateTime.Now;
            TimeZone gmt = TimeZone.CurrentTimeZone;

            TimeSpan tz = gmt.GetUtcOffset(t1);

            // The loop below divides by 100 until the value is under 100: 456 becomes 4, 56 stays
            // 56, and 7 stays 7.
            int Milli = Math.Abs(t1.Millisecond);

            while (Milli >= 100) Milli = Milli / 100;




            string formattedLine = "<![LOG[" + Text + "]LOG]!><" +

               @"time=""" + t1.Hour + ":" + t1.Minute + ":" + t1.Second + "." + Milli + "+" + tz.TotalMinutes + @""" " +

               @"date=""" + t1.Month + "-" + t1.Day + "-" + t1.Year + @""" " +

               @"component=""" + Component + @""" " +

               @"context=""""" + " " +

               @"type=""" + ErrorLevel + @""" " +

               @"thread=""" + ProcessID + @""" " +

               @"file=""" + Component + @""">";

            return formattedLine;

        }

        /// <summary>
        /// Returns the special folder selected by the constant below, read from a 260-character
        /// buffer. If the call fails the buffer is left empty, giving an empty string.
        /// </summary>
        private static string GetSystemDirectory()
        {
            StringBuilder path = new StringBuilder(260);
            SHGetSpecialFolderPath(IntPtr.Zero, path, 0x0029, false);
            return path.ToString();
        }

        /// <summary>
        /// Uses the current culture's uppercase rules; hash strings are compared through it.
        /// </summary>
        public static string Upper(string strParam)
        {
            return strParam.ToUpper();

        }
        /// <summary>
        /// Scans the command line once. /REMOVE switches the mode, /TEMPLATE writes a blank
        /// Install.xml and exits, and any argument containing /? prints a help page chosen from the
        /// whole argument string and exits with 0. The first argument is the launcher's own path,
        /// so it is checked too. Because help and template exit at once, later switches are never
        /// seen, while a /REMOVE given earlier has already been applied.
        /// </summary>
        private static void GetStartupSwitches()
        {

            string[] args = System.Environment.GetCommandLineArgs();

            string ArgumentString = "";
            foreach (string arg in args)
            {
                // Each argument is prefixed with a space, so the topic checks below look for a
                // keyword at the start of a word; /? APP:MSI yields the text " APP:MSI".
                ArgumentString = ArgumentString + " " + arg;
            }

            foreach (string arg in args)
            {
                Console.WriteLine("ARGS = " + arg);

                // Exact apart from case; unlike /TEMPLATE, this argument is not trimmed.
                if (arg.ToUpper() == "/REMOVE")
                {
                    varMODE = "Remove";
                }

                if (arg.ToUpper().Trim() == "/TEMPLATE")
                {
                    // Create a blank Install.xml template
                    CreateBlankTemplate();
                    Environment.Exit(0);
                }

                if (arg.ToUpper().Contains("/?"))
                {



                    // The order matters because these are substring tests: VARDISP must come
                    // before VAR, and APP:MSIRM before APP:MSI, since the shorter keyword is
                    // contained in the longer one.
                    if (ArgumentString.ToUpper().Contains(" VARDISP"))
                        DisplayVariableValuesHelpMenu();
                    else
                        if (ArgumentString.ToUpper().Contains(" COND"))
                        DisplayCondHelpMenu();
                    else
                        if (ArgumentString.ToUpper().Contains(" APP:EXE"))
                        DisplayAppEXEHelpMenu();
                    else
                        if (ArgumentString.ToUpper().Contains(" APP:MSIRM"))
                        DisplayAppMSIRMHelpMenu();
                    else
                        if (ArgumentString.ToUpper().Contains(" APP:MSI"))
                        DisplayAppMSIHelpMenu();
                    else
                        if (ArgumentString.ToUpper().Contains(" APP:MSU"))
                        DisplayAppMSUHelpMenu();
                    else
                        if (ArgumentString.ToUpper().Contains(" APP:MSP"))
                        DisplayAppMSPHelpMenu();
                    else
                        if (ArgumentString.ToUpper().Contains(" APP:VBS"))
                        DisplayAppVBSHelpMenu();
                    else
                        if (ArgumentString.ToUpper().Contains(" APP:CMD"))
                        DisplayAppCMDHelpMenu();
                    else
                        if (ArgumentString.ToUpper().Contains(" APP:PS1"))
                        DisplayAppPS1HelpMenu();
                    else
                        if (ArgumentString.ToUpper().Contains(" VAR"))
                        DisplayVariableHelpMenu();
                    else
                        DisplayRootHelpMenu();

                    Environment.Exit(0);
                }
            }



        }

        // Displays the default Help menu for Launcher
        private static void DisplayRootHelpMenu()
        {
            // Prints the switches and help topics. The keywords listed must match the substrings
            // GetStartupSwitches tests for.
            WriteFullLine("     Launcher Usage");
            System.Console.WriteLine("\r\n");

            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.WriteLine("eg. Launcher.exe           - Runs in install mode\r\n    Launcher.exe /REMOVE   - Runs in remove mode\r\n    Launcher.exe /TEMPLATE - Creates a blank template");
            System.Console.WriteLine("\r\n");
            // Display Main help message
            System.Console.WriteLine("    /?           Displays this screen");
            System.Console.WriteLine("    /? APP:EXE   Help with Executable Install Syntax");
            System.Console.WriteLine("    /? APP:MSI   Help with Windows Installer Install Syntax");
            System.Console.WriteLine("    /? APP:MSP   Help with Patch Install Syntax");
            System.Console.WriteLine("    /? APP:MSU   Help with Micrsoosft Update Install Syntax");
            System.Console.WriteLine("    /? APP:VBS   Help with VBScript Install Syntax");
            System.Console.WriteLine("    /? APP:CMD   Help with Batch File Install Syntax");
            System.Console.WriteLine("    /? APP:PS1   Help with Powershell Script Install Syntax");
            System.Console.WriteLine("    /? APP:MSIRM Help Removing Windows Installer Packages Syntax");
            System.Console.WriteLine("\r\n");
            System.Console.WriteLine("    /? COND      Help with Conditions  Usage");
            System.Console.WriteLine("    /? VAR       Help with on Variable Usage");
            System.Console.WriteLine("    /? VARDISP   Display Current Variable Values");
        }
        // Displays the Vars help menu for Launcher
        private static void DisplayVariableHelpMenu()
        {

            // Lists a subset of the tokens ReplaceVariables understands; the @OSYSTEM example is
            // computed live for this machine.
            WriteFullLine("     Launcher - Variables");
            System.Console.WriteLine("\r\n");


            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.WriteLine("  Variables may be used within XML Conditions or Arguments");
            System.Console.WriteLine("");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @OSYSTEM   ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("= The Operating System e.g." + determineOS() + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @PATH      ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("= The local path of the directory containing the launcher\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @COMSPEC   ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("= DOS Comspec\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  [" + '"' + "]   ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("     = Will be replaced with double quotes on execution\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @PCNAME    ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("= The name of the local machine\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @IPADDRESS ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("= The IP Address (version 4) of the machine\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @WINDIR    ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("= The Windows Directory of the machine\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @TEMP      ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("= The Temp Directory\r\n");
            System.Console.WriteLine("");
            System.Console.WriteLine("\r\n  A valid Install.xml file must exist in the same subdirectory as the launcher. \r\n");


        }
        // Displays the current variable values for Launcher
        private static void DisplayVariableValuesHelpMenu()
        {

            // Prints current values by passing each token through ReplaceVariables, so a token
            // that cannot be resolved, such as @IPADDRESS when the UDP lookup fails, is printed as
            // the token itself. The @PATH row calls GetPath, which also resets the static path.
            WriteFullLine("     Launcher - Variable Values");
            System.Console.WriteLine("\r\n");

            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.WriteLine("  Current Variables set with this machine");
            System.Console.WriteLine("");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @OSYSTEM   ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("      =  " + determineOS() + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @DOMAIN    ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("      =  " + ReplaceVariables("@DOMAIN") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @USERDOMAIN    ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("  =  " + ReplaceVariables("@DOMAIN") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @SHORTDOMAIN");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("     =  " + ReplaceVariables("@SHORTDOMAIN") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @PRODUCTNAME");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("     =  " + ReplaceVariables("@PRODUCTNAME") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @CPUARCH    ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("     =  " + ReplaceVariables("@CPUArch") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @PATH      ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("      =  " + GetPath() + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @COMSPEC   ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("      =  " + ReplaceVariables("@COMSPEC") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @PCNAME    ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("      =  " + ReplaceVariables("@PCNAME") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @COMPUTERNAME");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("    =  " + ReplaceVariables("@COMPUTERNAME") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @IPADDRESS ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("      =  " + ReplaceVariables("@IPADDRESS") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @ALLUSERSPROFILE");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write(" =  " + ReplaceVariables("@AllUsersProfile") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @APPDATA    ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("     =  " + ReplaceVariables("@Appdata") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @HOMEDRIVE  ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("     =  " + ReplaceVariables("@Homedrive") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @LOGONSERVER");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("     =  " + ReplaceVariables("@Logonserver") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @WINDIR     ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("     =  " + ReplaceVariables("@WINDIR") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @SYSTEMDIR     ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("  =  " + ReplaceVariables("@SYSTEMDIR") + "\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("  @TEMP       ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("     =  " + ReplaceVariables("@TEMP") + "\r\n");

            System.Console.WriteLine("");
            System.Console.WriteLine("  A valid Install.xml file must exist in the same subdirectory as the launcher. \r\n");


        }
        // Displays the AppEXE help menu for Launcher
        private static void DisplayAppEXEHelpMenu()
        {
            // In the sample element, Args2 is 0 because RunExe reads Args2 as the list of allowed
            // exit codes.
            WriteFullLine("     Install Executable");
            System.Console.WriteLine("\r\n");

            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.WriteLine("");
            System.Console.WriteLine("<Installer Name=" + '"' + "A1" + '"' + " Type=" + '"' + "EXE" + '"' + " Target=" + '"' + "MyExe.exe" + '"' + " Args=" + '"' + '"' + " Args2=" + '"' + "0" + '"' + " Enc=" + '"' + "False" + '"' + " Conditions=" + '"' + '"' + "/>\r\n");
            System.Console.WriteLine("");
            System.Console.WriteLine("XML Attributes");
            System.Console.WriteLine("");
            System.Console.WriteLine("Name        = A non-functional name used for logging of the install action\r\nType        = Setup EXE install\r\nTarget      = The executable to be called\r\nArgs        = Parameters to be passed to the installer\r\nArgs2       = Acceptable Return Codes for the installer\r\nEnc         = Bool value indication command-line is encrypted\r\nConditions  = Conditions to be evaluated before ruinning this install\r\n\r\nA valid Install.xml file must exist in the same subdirectory as the launcher. \r\n");



        }
        // Displays the AppMSI help menu for Launcher
        private static void DisplayAppMSIHelpMenu()
        {

            // For MSI, Args names the transform and Args2 carries extra msiexec switches, matching
            // how ParseInstallXML passes them to RunMSI.
            WriteFullLine("     Launcher - Install Windows Installer");
            System.Console.WriteLine("\r\n");

            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.WriteLine("");
            System.Console.WriteLine("<Installer Name=" + '"' + "A1" + '"' + " Type=" + '"' + "MSI" + '"' + " Target=" + '"' + "MyMsi.msi" + '"' + " Args=" + '"' + '"' + " Args2=" + '"' + '"' + " Enc=" + '"' + "False" + '"' + " Conditions=" + '"' + '"' + "/>\r\n");
            System.Console.WriteLine("");
            System.Console.WriteLine("XML Attributes");
            System.Console.WriteLine("");
            System.Console.WriteLine("Name        = A non-functional name used for logging of the install action\r\nType        = MSI\r\nTarget      = The MSI to be called\r\nArgs        = Transform Name (if any)\r\nArgs2       = Additional switches or Public Properties (/qn is already passed)\r\nEnc         = Bool value indication command-line is encrypted (not enacted)\r\nConditions  = Conditions to be evaluated before running this install\r\n\r\nA valid Install.xml file must exist in the same subdirectory as the launcher. \r\n");


        }
        // Displays the MSIRM help menu for Launcher
        private static void DisplayAppMSIRMHelpMenu()
        {

            // MSIRM's Target is a ProductCode, not a file name, because RunMSIRemoval passes it
            // straight to msiexec /x.
            WriteFullLine("     Launcher - Remove MSI");
            System.Console.WriteLine("\r\n");

            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.WriteLine("");
            System.Console.WriteLine("<Installer Name=" + '"' + "A1" + '"' + " Type=" + '"' + "MSIRM" + '"' + " Target=" + '"' + "{ProductCode}" + '"' + " Args=" + '"' + '"' + " Args2=" + '"' + '"' + " Enc=" + '"' + "False" + '"' + " Conditions=" + '"' + '"' + "/>\r\n");
            System.Console.WriteLine("");
            System.Console.WriteLine("XML Attributes");
            System.Console.WriteLine("");
            System.Console.WriteLine("Name        = A non-functional name used for logging of the install action\r\nType        = MSIRM\r\nTarget      = The MSI ProductCode to be uninstalled\r\nArgs        = \r\nArgs2       = \r\nEnc         = Bool value indication command-line is encrypted (not enacted)\r\nConditions  = Conditions to be evaluated before running this install\r\n\r\nA valid Install.xml file must exist in the same subdirectory as the launcher. \r\n");


        }
        // Displays the AppMSU help menu for Launcher
        private static void DisplayAppMSUHelpMenu()
        {

            WriteFullLine("     Launcher - Install Windows Installer");
            System.Console.WriteLine("\r\n");

            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.WriteLine("");
            System.Console.WriteLine("<Installer Name=" + '"' + "A1" + '"' + " Type=" + '"' + "MSU" + '"' + " Target=" + '"' + "MyUpdate.msu" + '"' + " Args=" + '"' + '"' + " Args2=" + '"' + '"' + " Enc=" + '"' + "False" + '"' + " Conditions=" + '"' + '"' + "/>\r\n");
            System.Console.WriteLine("");
            System.Console.WriteLine("XML Attributes");
            System.Console.WriteLine("");
            System.Console.WriteLine("Name        = A non-functional name used for logging of the install action\r\nType        = MSU\r\nTarget      = The MSU Update to be called\r\nArgs        = \r\nArgs2       = \r\nEnc         = Bool value indication command-line is encrypted (not enacted)\r\nConditions  = Conditions to be evaluated before running this install\r\n\r\nA valid Install.xml file must exist in the same subdirectory as the launcher. \r\n");


        }
        // Displays the appMSP help menu for Launcher
        private static void DisplayAppMSPHelpMenu()
        {
            WriteFullLine("     Launcher - Install Microsoft Patch");
            System.Console.WriteLine("\r\n");

            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.WriteLine("");
            System.Console.WriteLine("<Installer Name=" + '"' + "A1" + '"' + " Type=" + '"' + "MSP" + '"' + " Target=" + '"' + "MyPatch.msp" + '"' + " Args=" + '"' + '"' + " Args2=" + '"' + '"' + " Enc=" + '"' + "False" + '"' + " Conditions=" + '"' + '"' + "/>\r\n");
            System.Console.WriteLine("");
            System.Console.WriteLine("XML Attributes");
            System.Console.WriteLine("");
            System.Console.WriteLine("Name        = A non-functional name used for logging of the install action\r\nType        = MSP\r\nTarget      = The MSP Patch to be called\r\nArgs        = \r\nArgs2       = \r\nEnc         = Bool value indication command-line is encrypted (not enacted)\r\nConditions  = Conditions to be evaluated before running this install\r\n\r\nA valid Install.xml file must exist in the same subdirectory as the launcher. \r\n");


        }
        // Displays the VBScript help menu for Launcher
        private static void DisplayAppVBSHelpMenu()
        {
            WriteFullLine("     Launcher - VBScript Installer");
            System.Console.WriteLine("\r\n");

            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.WriteLine("");
            System.Console.WriteLine("<Installer Name=" + '"' + "A1" + '"' + " Type=" + '"' + "VBS" + '"' + " Target=" + '"' + "MyScript.vbs" + '"' + " Args=" + '"' + '"' + " Args2=" + '"' + '"' + " Enc=" + '"' + "False" + '"' + " Conditions=" + '"' + '"' + "/>\r\n");
            System.Console.WriteLine("");
            System.Console.WriteLine("XML Attributes");
            System.Console.WriteLine("");
            System.Console.WriteLine("Name        = A non-functional name used for logging of the install action\r\nType        = VBS\r\nTarget      = The VB Script to be called\r\nArgs        = \r\nArgs2       = \r\nEnc         = Bool value indication command-line is encrypted (not enacted)\r\nConditions  = Conditions to be evaluated before running this install\r\n\r\nA valid Install.xml file must exist in the same subdirectory as the launcher. \r\n");

        }
        // Displays the AppCommand help menu for Launcher
        private static void DisplayAppCMDHelpMenu()
        {
            WriteFullLine("     Launcher - Batch File Install");
            System.Console.WriteLine("\r\n");

            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.WriteLine("");
            System.Console.WriteLine("<Installer Name=" + '"' + "A1" + '"' + " Type=" + '"' + "CMD" + '"' + " Target=" + '"' + "MyScipt.cmd" + '"' + " Args=" + '"' + '"' + " Args2=" + '"' + '"' + " Enc=" + '"' + "False" + '"' + " Conditions=" + '"' + '"' + "/>\r\n");
            System.Console.WriteLine("");
            System.Console.WriteLine("XML Attributes");
            System.Console.WriteLine("");
            System.Console.WriteLine("Name        = A non-functional name used for logging of the install action\r\nType        = MSU\r\nTarget      = The Batch File to be called\r\nArgs        = \r\nArgs2       = \r\nEnc         = Bool value indication command-line is encrypted (not enacted)\r\nConditions  = Conditions to be evaluated before running this install\r\n\r\nA valid Install.xml file must exist in the same subdirectory as the launcher. \r\n");


        }
        // Displays the AppPowershell help menu for Launcher
        private static void DisplayAppPS1HelpMenu()
        {

            WriteFullLine("     Launcher - Powershell Installation");
            System.Console.WriteLine("\r\n");

            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.WriteLine("");
            System.Console.WriteLine("<Installer Name=" + '"' + "A1" + '"' + " Type=" + '"' + "PS1" + '"' + " Target=" + '"' + "MyScript.psq" + '"' + " Args=" + '"' + '"' + " Args2=" + '"' + '"' + " Enc=" + '"' + "False" + '"' + " Conditions=" + '"' + '"' + "/>\r\n");
            System.Console.WriteLine("");
            System.Console.WriteLine("XML Attributes");
            System.Console.WriteLine("");

            System.Console.WriteLine("Name        = A non-functional name used for logging of the install action\r\nType        = MSU\r\nTarget      = The Powershell Script to be called\r\nArgs        = \r\nArgs2       = \r\nEnc         = Bool value indication command-line is encrypted (not enacted)\r\nConditions  = Conditions to be evaluated before running this install\r\n\r\nA valid Install.xml file must exist in the same subdirectory as the launcher. \r\n");



        }

        // Displays the Conditions help menu for Launcher
        private static void DisplayCondHelpMenu()
        {

            // Documents the operators CheckConditions accepts. The [ARP] forms compare against
            // display names from both uninstall registry lists.
            WriteFullLine("     Launcher - Conditional Statements");
            System.Console.WriteLine("\r\n");

            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.WriteLine("");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.WriteLine("  < Conditions=" + '"' + '"' + " >  \r\n");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.WriteLine("");
            System.Console.WriteLine("  Positive Conditional statements determine if an installer type should run.");
            System.Console.WriteLine("  All Installer types support Conditional statements.");
            System.Console.WriteLine("");
            System.Console.WriteLine("  Operators");
            System.Console.WriteLine("");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("     =    ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("Returns positive if both elements are equal\r\n");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("    <>    ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("Returns positive if both elements are different \r\n");
            System.Console.WriteLine("");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("   [ARP]= ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write(" 'Myapp' Returns positive is 'string' exists as an installed \r\n");
            System.Console.WriteLine("                   application.  String is determined by Add / Remove");
            System.Console.WriteLine("                   Programs.  Note there is no space before the '='");
            System.Console.WriteLine("");
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.Write("   [ARP]<> ");
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.Write("'Myapp' Returns positive is 'string' exists as an installed \r\n");
            System.Console.WriteLine("                   application.  String is determined by Add / Remove");
            System.Console.WriteLine("                   Programs.  Note there is no space before the '='");


        }
        /// <summary>
        /// Draws a two-line banner filled to the console window's width: a blank coloured line,
        /// then the title padded with spaces. ResetColor then restores the console's colours.
        /// </summary>
        private static void WriteFullLine(string value)
        {
            // set colour scheme
            System.Console.BackgroundColor = ConsoleColor.DarkBlue;
            System.Console.ForegroundColor = ConsoleColor.White;
            // show the full width header
            System.Console.WriteLine("".PadRight(System.Console.WindowWidth));
            System.Console.WriteLine(value.PadRight(System.Console.WindowWidth));
            System.Console.ResetColor();
        }

        /// <summary>
        /// Full path of the package log file. It is empty until ParseInstallXML reads the package
        /// name, and LogError skips file output while it is empty.
        /// </summary>
        private static string logFileName = "";

        /// <summary>
        /// Holds the string reversal that packguid applies to each GUID segment.
        /// </summary>
        private static class StringHelper
        {
            public static string ReverseString(string s)
            {
                // Traced: ABCD reverses to DCBA. Reversing UTF-16 units is enough for the hex
                // digits packguid passes in.
                char[] arr = s.ToCharArray();
                Array.Reverse(arr);
                return new string(arr);
            }
        }

    }



}
