/*
 * Runs Launcher under Wine once for each kind of job and checks what it leaves behind. Each case
 * asks Host for a fresh package folder with an Install.xml, then adds the payload the item names:
 * an MSI built by wixl, an MSU packed with gcab, a patch made with Libmsi, a script or an App-V
 * manifest. It then runs Launcher.exe and checks the exit code, the printed output, the MIF file
 * in the Windows folder and the registry keys the install should have written. All cases share one
 * Wine prefix, so what one case installs stays there for the rest of the run.
 */
using Xunit;

namespace InstallXML.Tests
{
    // One case a job of Launcher, each through a package folder as SCCM hands it over
    public class JobTests
    {
        /// <summary>
        /// The line a MIF holds after a successful job; cases search the MIF text for it.
        /// </summary>
        const string Success = "VALUE = \"SUCCESS\"";

        [Fact]
        public void MsiInstallsAndMsirmRemovesInRemoveMode()
        {
            const string code = "{1A2B3C4D-5E6F-4A8B-9C0D-E1F2A3B4C5D6}";
            var dir = Host.Package("MsiJob", Host.Item("A1", "MSI", "demo.msi"), Host.Item("R1", "MSIRM", code));
            Host.Msi(dir, "demo.msi", code, "Msi Job App", "1.2.3");

            var install = Host.Run(dir);
            Assert.Equal(0, install.Code);
            Assert.Contains("Msi Job App", Host.Reg(@"HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall\" + code));
            // Windows Installer keys a product by its packed code, with each group reversed and
            // the last two groups reversed by byte pairs: 1A2B3C4D becomes D4C3B2A1, 9C0D becomes
            // C9D0. Its Version DWORD packs major<<24 | minor<<16 | build, so 1.2.3 reads
            // 0x1020003.
            Assert.Contains("0x1020003", Host.Reg(@"HKCR\Installer\Products\D4C3B2A1F6E5B8A4C9D01E2F3A4B5C6D"));
            Assert.Contains(Success, File.ReadAllText(Host.Mif("MsiJob")));
            Assert.True(File.Exists(Host.Log("MsiJob.sig")));
            // Launcher registers itself as an Application event source, which gives it an
            // EventMessageFile value.
            Assert.Contains("EventMessageFile", Host.Reg(@"HKLM\SYSTEM\CurrentControlSet\Services\EventLog\Application\Launcher"));

            var remove = Host.Run(dir, "/REMOVE");
            Assert.Equal(0, remove.Code);
            // Reg returns "" only for a missing key, so this shows the uninstall deleted the
            // product's Uninstall key.
            Assert.Equal("", Host.Reg(@"HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall\" + code));
            Assert.Contains("Successful Removal", File.ReadAllText(Host.Mif("MsiJob")));
            Assert.False(File.Exists(Host.Log("MsiJob.sig")));
        }

        // A package whose one item runs a script: Launcher exits 0 and the MIF says SUCCESS
        static (string Dir, string Output) Succeeds(string package, string item, string script, string text)
        {
            // The script is written after Package, because Package deletes and recreates the
            // folder.
            var dir = Host.Package(package, item);
            File.WriteAllText(Path.Combine(dir, script), text);
            var run = Host.Run(dir);
            Assert.Equal(0, run.Code);
            Assert.Contains(Success, File.ReadAllText(Host.Mif(package)));
            return (dir, run.Output);
        }

        [Fact]
        public void ExeAcceptsAListedNonZeroExitCode()
        {
            // Args2 lists the accepted exit codes, with spaces allowed after the commas; setup.cmd
            // exits 5, which is in the list, so the item succeeds.
            var run = Succeeds("ExeJob", Host.Item("E1", "EXE", "setup.cmd", "", "0, 5"), "setup.cmd", "exit /b 5\r\n");
            Assert.Contains("E1 Allowable Exit Code Received = 5", run.Output);
        }

        [Fact]
        public void CmdRunsTheBatchFileWithItsArgs()
        {
            // args.txt is read back from the package folder, so the batch file runs with that
            // folder as its working directory and gets Args split into %1 and %2.
            var run = Succeeds("CmdJob", Host.Item("C1", "CMD", "job.cmd", "one two"), "job.cmd", "echo %1 %2> args.txt\r\n");
            Assert.Equal("one two", File.ReadAllText(Path.Combine(run.Dir, "args.txt")).Trim());
        }

        [Fact]
        public void VbsQuitCodeIsCheckedAgainstArgs2()
        {
            // Args "7" reaches the script as its first argument and comes back as its quit code;
            // "0,7" accepts it.
            var run = Succeeds("VbsJob", Host.Item("V1", "VBS", "job.vbs", "7", "0,7"), "job.vbs", "WScript.Quit CInt(WScript.Arguments(0))\r\n");
            Assert.Contains("Actual Exit Code = 7", run.Output);
        }

        [Fact]
        public void Ps1RunsThroughPowershell()
        {
            var run = Succeeds("Ps1Job", Host.Item("P1", "PS1", "job.ps1", "-Quiet"), "job.ps1", "exit 0\r\n");
            // The expected text is matched exactly as Launcher prints it for a PS1 item.
            Assert.Contains("P1Powershell Install Success Return Code = 0", run.Output);
        }

        [Fact]
        public void MsuInstallsTheUpdate()
        {
            var dir = Host.Package("MsuJob", Host.Item("U1", "MSU", "update.msu"));
            // The update manifest and the unattend file carry the same identity, so the servicing
            // step finds the package it is told to install.
            const string identity = "<assemblyIdentity name=\"Package_for_KB999999\" version=\"1.0.0.0\" processorArchitecture=\"amd64\" language=\"neutral\" publicKeyToken=\"31bf3856ad364e35\"/>";
            File.WriteAllText(Path.Combine(dir, "update.mum"), "<assembly xmlns=\"urn:schemas-microsoft-com:asm.v3\" manifestVersion=\"1.0\">" + identity +
                "<registryKeys><registryKey keyName=\"HKEY_LOCAL_MACHINE\\SOFTWARE\\LauncherTests\\Msu\"><registryValue name=\"KB999999\" valueType=\"REG_SZ\" value=\"applied\"/></registryKey></registryKeys></assembly>");
            File.WriteAllText(Path.Combine(dir, "update.xml"), "<unattend xmlns=\"urn:schemas-microsoft-com:unattend\"><servicing><package action=\"install\">" + identity + "</package></servicing></unattend>");
            // gcab packs the manifest into inner.cab, then packs inner.cab and update.xml into
            // update.msu: a cab within a cab, plus the unattend file.
            Host.Exec("gcab", "-c", "-n", Path.Combine(dir, "inner.cab"), Path.Combine(dir, "update.mum"));
            Host.Exec("gcab", "-c", "-n", Path.Combine(dir, "update.msu"), Path.Combine(dir, "inner.cab"), Path.Combine(dir, "update.xml"));

            var run = Host.Run(dir);
            Assert.Equal(0, run.Code);
            // The manifest's registry value appears only once the update has been applied.
            Assert.Contains("applied", Host.Reg(@"HKLM\SOFTWARE\LauncherTests\Msu"));
            Assert.Contains("Successful Patch install", File.ReadAllText(Host.Mif("MsuJob")));
        }

        [Fact]
        public void MspPatchesTheInstalledProduct()
        {
            const string code = "{7E6D5C4B-3A29-4F18-B7E6-D5C4B3A29F18}";
            // M1 installs the base product before M2 patches it, so the patch finds its target
            // installed.
            var dir = Host.Package("MspJob", Host.Item("M1", "MSI", "base.msi") + Host.Item("M2", "MSP", "fix.msp"));
            Host.Msi(dir, "base.msi", code, "Msp Job App", "2.0.0");
            // Libmsi creates a patch database whose TEMPLATE property is base.msi's product code
            // and whose UUID is the patch code.
            Host.Exec("/usr/bin/python3", "-c", @"import sys, gi
gi.require_version('Libmsi', '1.0')
from gi.repository import Libmsi
db = Libmsi.Database.new(sys.argv[1], Libmsi.DbFlags.CREATE | Libmsi.DbFlags.PATCH, None)
info = Libmsi.SummaryInfo.new(db, 20)
info.set_string(Libmsi.Property.TEMPLATE, sys.argv[2])
info.set_string(Libmsi.Property.UUID, '{3C2B1A09-8F7E-4D6C-A5B4-C3D2E1F0A9B8}')
info.persist()
db.commit()", Path.Combine(dir, "fix.msp"), code);

            var run = Host.Run(dir);
            Assert.Equal(0, run.Code);
            Assert.Contains("M2 Install Success Return Code = 0", run.Output);
        }

        [Fact]
        public void AppVAddsThenRemovesThroughSftmime()
        {
            // The APPV item takes the OSD manifest as Target and the SFT file as Args; the APPVRM
            // item, with an empty target, unpublishes and deletes the package.
            var dir = Host.Package("AppvJob", Host.Item("V1", "APPV", "app.osd", "app.sft") + Host.Item("V2", "APPVRM", ""));
            File.WriteAllText(Path.Combine(dir, "app.osd"), "<SOFTPKG NAME=\"AppvJob\"/>");

            var run = Host.Run(dir);
            Assert.Equal(0, run.Code);
            Assert.Contains($@"sftmime /ADD package:AppvJob /manifest {Host.WinPath(dir)}\app.osd /overrideurl {Host.WinPath(dir)}\app.sft /GLOBAL", run.Output);
            Assert.Contains("sftmime /UNPUBLISH package:AppvJob", run.Output);
            Assert.Contains("sftmime /DELETE package:AppvJob", run.Output);

            // sftmime fails on a manifest the package lacks: the item fails with its code
            File.Delete(Path.Combine(dir, "app.osd"));
            var missing = Host.Run(dir);
            Assert.Equal(2, missing.Code);
            Assert.Contains("VALUE = \"FAIL\"", File.ReadAllText(Host.Mif("AppvJob")));
            // No UNPUBLISH shows that the items after the failed one did not run.
            Assert.DoesNotContain("sftmime /UNPUBLISH", missing.Output);
        }

        [Fact]
        public void TemplateWritesABlankInstallXmlAndEnds()
        {
            // With install null, Package writes no Install.xml, so /TEMPLATE has a folder with no
            // Install.xml to start from.
            var dir = Host.Package("My_PackageName", null);

            var run = Host.Run(dir, "/TEMPLATE");
            Assert.Equal(0, run.Code);
            var template = File.ReadAllText(Path.Combine(dir, "Install.xml"));
            Assert.Contains("<Package Name=\"My_PackageName\">", template);
            Assert.Contains("Type=\"MSI\" Target=\"Setup.Msi\"", template);
            Assert.Contains("Type=\"MSIRM\"", template);
            // No MIF shows that /TEMPLATE ends before any job runs.
            Assert.False(File.Exists(Host.Mif("My_PackageName")));
        }

        [Fact]
        public void HelpShowsTheRootAndTopicScreens()
        {
            // With no topic, /? shows the root screen, which lists each topic's syntax; a topic
            // gives its own titled screen.
            Assert.Contains("/? APP:MSIRM Help Removing Windows Installer Packages Syntax", Host.Help(""));
            Assert.Contains("Launcher - Remove MSI", Host.Help("APP:MSIRM"));
            Assert.Contains("Launcher - Install Windows Installer", Host.Help("APP:MSI"));
        }

        [Fact]
        public void SccmCacheDeliveryPassesTheDistributionPointAsSourcelist()
        {
            var ccm = Path.Combine(Host.WinDir, "syswow64", "CCM");
            // The package folder sits in the SCCM client cache under syswow64\CCM, where Launcher
            // looks for the download log.
            var dir = Host.Package("SccmJob", Host.Item("S1", "MSI", "sccm.msi"), dir: Path.Combine(ccm, "Cache", "ABC00001.1.System"));
            Host.Msi(dir, "sccm.msi", "{5B4A3C2D-1E0F-4A9B-8C7D-6E5F4A3B2C1D}", "Sccm Job App", "1.0.0");
            Directory.CreateDirectory(Path.Combine(ccm, "Logs"));
            File.WriteAllText(Path.Combine(ccm, "Logs", "DataTransferService.log"),
                "<![LOG[DTSJob {0} created to download from 'http://dp.example/SMS_DP_SMSPKG$/ABC00001' to 'C:\\windows\\syswow64\\CCM\\Cache\\ABC00001.1.System'.]LOG]!>\r\n");

            var run = Host.Run(dir);
            Assert.Equal(0, run.Code);
            Assert.Contains(@"DistibutionPoint = \\dp.example\sms_dp_smspkg$\abc00001", run.Output);
            // sccm.msi stores [SOURCELIST] in this key, so finding the UNC path here shows that
            // msiexec was given it as SOURCELIST.
            Assert.Contains(@"\\dp.example\sms_dp_smspkg$\abc00001", Host.Reg(@"HKLM\Software\LauncherTests\Sccm Job App"));
        }
    }
}
