using Xunit;

namespace InstallXML.Tests
{
    // One case a job of Launcher, each through a package folder as SCCM hands it over
    public class JobTests
    {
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
            Assert.Contains("0x1020003", Host.Reg(@"HKCR\Installer\Products\D4C3B2A1F6E5B8A4C9D01E2F3A4B5C6D"));
            Assert.Contains(Success, File.ReadAllText(Host.Mif("MsiJob")));
            Assert.True(File.Exists(Host.Log("MsiJob.sig")));
            Assert.Contains("EventMessageFile", Host.Reg(@"HKLM\SYSTEM\CurrentControlSet\Services\EventLog\Application\Launcher"));

            var remove = Host.Run(dir, "/REMOVE");
            Assert.Equal(0, remove.Code);
            Assert.Equal("", Host.Reg(@"HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall\" + code));
            Assert.Contains("Successful Removal", File.ReadAllText(Host.Mif("MsiJob")));
        }
    }
}
