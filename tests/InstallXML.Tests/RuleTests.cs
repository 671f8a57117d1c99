using Xunit;

namespace InstallXML.Tests
{
    // The rules, branches and error paths the jobs rest on
    public class RuleTests
    {
        [Fact]
        public void MsiRemovesAnOlderVersionThenSkipsTheSameOne()
        {
            const string code = "{4D3C2B1A-6F5E-4B8A-9D0C-1E2F3A4B5C6D}";
            // The packed form of this code is A1B2C3D4E5F6A8B4D9C0E1F2A3B4C5D6; after the upgrade
            // its version reads 0x1020003, that is 1.2.3.
            var (dir, upgrade) = Upgrade(code, "MsiRules", "1.0.0", "1.2.3");
            Assert.Equal(0, upgrade.Code);
            Assert.Contains("Existing Product - lower Minor Version", upgrade.Output);
            Assert.Contains("0x1020003", Host.Reg(@"HKCR\Installer\Products\A1B2C3D4E5F6A8B4D9C0E1F2A3B4C5D6"));

            // Same version installed: the item is skipped without running msiexec and still counts
            // as success.
            var again = Host.Run(dir);
            Assert.Equal(0, again.Code);
            Assert.Contains("Product Already Installed", again.Output);
            Assert.DoesNotContain("MSIExec Return Code", again.Output);
            Assert.Contains("Product Already Installed", File.ReadAllText(Host.Mif("MsiRules")));

            // A newer major version stays installed, though its minor version is lower
            dir = Host.Package("MsiRules", Host.Item("A1", "MSI", "older.msi"));
            Host.Msi(dir, "older.msi", code, "MsiRules", "0.5.0");
            var older = Host.Run(dir);
            Assert.DoesNotContain("Existing Product - lower", older.Output);
            Assert.Contains("0x1020003", Host.Reg(@"HKCR\Installer\Products\A1B2C3D4E5F6A8B4D9C0E1F2A3B4C5D6"));

            // An installed 0.x version is read from the registry as well
            var (_, fromZero) = Upgrade("{9C8B7A6D-5E4F-4D3C-8B2A-1F0E9D8C7B6A}", "MsiRules Zero", "0.1.0", "0.2.0");
            Assert.Equal(0, fromZero.Code);
            Assert.Contains("Existing Product - lower Minor Version", fromZero.Output);
        }

        // A package of the newer version, run where msiexec has installed the older one
        static (string Dir, (int Code, string Output) Run) Upgrade(string code, string product, string from, string to)
        {
            // Every call reuses and wipes the MsiRules folder. old.msi and new.msi share the
            // product code and differ only in version.
            var dir = Host.Package("MsiRules", Host.Item("A1", "MSI", "new.msi"));
            Host.Msi(dir, "old.msi", code, product, from);
            Host.Msi(dir, "new.msi", code, product, to);
            // The older version goes in through msiexec itself, not Launcher; /qn runs it with no
            // UI.
            Host.Exec("wine", "msiexec", "/i", Path.Combine(dir, "old.msi"), "/qn");
            return (dir, Host.Run(dir));
        }

        [Fact]
        public void AnItemFailsWhenAFileItNamesIsAbsent()
        {
            var dir = Host.Package("MsiAbsent", Host.Item("A1", "MSI", "absent.msi"));
            var noMsi = Host.Run(dir);
            // An absent file fails the item with code 1 before the installer runs.
            Assert.Equal(1, noMsi.Code);
            Assert.Contains(@"absent.msi Not Present", noMsi.Output);
            Assert.Contains("VALUE = \"FAIL\"", File.ReadAllText(Host.Mif("MsiAbsent")));

            // Args names a transform here, checked for presence like the MSI.
            dir = Host.Package("MsiAbsent", Host.Item("A1", "MSI", "present.msi", "absent.mst"));
            Host.Msi(dir, "present.msi", "{6E5D4C3B-2A19-4E8D-A7C6-B5A4F3E2D1C0}", "Msi Absent App", "1.0.0");
            var noMst = Host.Run(dir);
            Assert.Equal(1, noMst.Code);
            Assert.Contains(@"absent.mst Not Present", noMst.Output);

            dir = Host.Package("MsiAbsent", Host.Item("E1", "EXE", "gone.exe"));
            var noExe = Host.Run(dir);
            Assert.Equal(1, noExe.Code);
            Assert.DoesNotContain("EXE: ", noExe.Output);
        }

        [Fact]
        public void AFailedItemStopsTheRunWithItsCode()
        {
            // F1 accepts only 0, so fail.cmd's 3 fails it and F2 must not run.
            var dir = Host.Package("FailRules", Host.Item("F1", "EXE", "fail.cmd", "", "0") + Host.Item("F2", "CMD", "after.cmd"));
            File.WriteAllText(Path.Combine(dir, "fail.cmd"), "exit /b 3\r\n");
            File.WriteAllText(Path.Combine(dir, "after.cmd"), "echo ran> after.txt\r\n");

            var run = Host.Run(dir);
            // Launcher exits with the failed item's code.
            Assert.Equal(3, run.Code);
            Assert.Contains("Processing ignored due to previous item failure", run.Output);
            Assert.False(File.Exists(Path.Combine(dir, "after.txt")));
            Assert.Contains("VALUE = \"FAIL\"", File.ReadAllText(Host.Mif("FailRules")));
            var log = File.ReadAllText(Host.Log("FailRules.log"));
            // Each entry is in the SCCM client's log format: the message in <![LOG[...]LOG]!>,
            // then time, date and component.
            Assert.Matches("<!\\[LOG\\[.*F1 Invalid Exit Code Received = 3.*\\]LOG\\]!><time=\"[0-9:.+-]+\" date=\"[0-9-]+\" component=\"Launcher.exe\"", log);
            Assert.False(File.Exists(Host.Log("FailRules.sig")));

            // A failing script after a successful one leaves a FAIL MIF
            dir = Host.Package("FailRules", Host.Item("C1", "CMD", "after.cmd") + Host.Item("C2", "CMD", "fail.cmd"));
            File.WriteAllText(Path.Combine(dir, "fail.cmd"), "exit /b 3\r\n");
            File.WriteAllText(Path.Combine(dir, "after.cmd"), "echo ran> after.txt\r\n");
            Assert.Equal(3, Host.Run(dir).Code);
            Assert.Contains("VALUE = \"FAIL\"", File.ReadAllText(Host.Mif("FailRules")));
        }

        [Fact]
        public void ConditionsChooseTheItemsAndVariablesAreReplaced()
        {
            // A1 must come first: E5 and E6 test [ARP] against cond.msi's product name, Cond Rules
            // App, which is present only once A1 has installed it.
            var dir = Host.Package("CondRules",
                Host.Item("A1", "MSI", "cond.msi") +
                Host.Item("E1", "EXE", "ok.cmd", "eq-true", "0", "x=x") +
                Host.Item("E2", "EXE", "ok.cmd", "eq-false", "0", "x=y") +
                Host.Item("E3", "EXE", "ok.cmd", "ne-true", "0", "x<>y") +
                Host.Item("E4", "EXE", "ok.cmd", "ne-false", "0", "x<>x") +
                Host.Item("E5", "EXE", "ok.cmd", "arp-true", "0", "[ARP]='Cond Rules App'") +
                Host.Item("E6", "EXE", "ok.cmd", "arp-false", "0", "[ARP]<>'Cond Rules App'") +
                Host.Item("E7", "EXE", "ok.cmd", @"@PATH @PCNAME [@OSYSTEM] 'a b' \'c\'", "0"));
            Host.Msi(dir, "cond.msi", "{2F1E0D9C-8B7A-4C6D-9E5F-4A3B2C1D0E9F}", "Cond Rules App", "1.0.0");
            File.WriteAllText(Path.Combine(dir, "ok.cmd"), "exit /b 0\r\n");

            var run = Host.Run(dir);
            Assert.Equal(0, run.Code);
            foreach (var ran in new[] { "eq-true", "ne-true", "arp-true" })
                Assert.Contains("ARGS = " + ran, run.Output);
            foreach (var skipped in new[] { "eq-false", "ne-false", "arp-false" })
                Assert.DoesNotContain("ARGS = " + skipped, run.Output);
            // @PATH becomes the package folder as WinPath gives it, @PCNAME a word with no space
            // or @, [@OSYSTEM] Windows 10 from Host's win10 setting; single quotes become double
            // ones and \' a plain quote.
            var pcName = System.Text.RegularExpressions.Regex.Escape(Host.WinPath(dir));
            Assert.Matches("ARGS = " + pcName + " [^@ ]+ \\[Windows 10] \"a b\" 'c'", run.Output);
        }

        [Fact]
        public void WithoutInstallXmlItSaysSoAndEnds()
        {
            var run = Host.Run(Host.Package("NoXml", null));
            // A missing Install.xml is not a failure: the exit code is 0.
            Assert.Equal(0, run.Code);
            Assert.Contains("Install.xml\" does not exist", run.Output);
        }
    }
}
