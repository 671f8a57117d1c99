using System.Diagnostics;
using System.Security;
using Xunit;

// The cases share one Wine prefix
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallXML.Tests
{
    // Lays out package folders and runs the published Launcher in Wine, as SCCM runs it on Windows
    static class Host
    {
        public static readonly string Bin = AppContext.BaseDirectory;
        /// <summary>
        /// Must stay after Bin: static fields are set in text order, and NewPrefix runs Exec, which
        /// reads Bin for WINEPATH. Being static, the prefix is made once per test process.
        /// </summary>
        public static readonly string WinDir = Path.Combine(NewPrefix(), "drive_c", "windows");

        // Each test run gets a new Wine prefix, so that what a case finds installed was installed by the run
        static string NewPrefix()
        {
            var prefix = Path.Combine(Path.GetTempPath(), "launcher-tests", "wine");
            if (Directory.Exists(prefix))
                Directory.Delete(prefix, true);
            // Processes that Exec starts inherit this, so every wine call of the run, Launcher's
            // too, uses the new prefix.
            Environment.SetEnvironmentVariable("WINEPREFIX", prefix);
            // Creates the prefix, which the reg add calls below need.
            Exec("wineboot", "-i");
            // Every 64-bit Windows has this key; a new Wine prefix does not
            Exec("wine", "reg", "add", @"HKLM\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall", "/f");
            // A new prefix reports Windows 7; Launcher sees Windows 10, as a current client does
            Exec("wine", "reg", "add", @"HKCU\Software\Wine\AppDefaults\Launcher.exe", "/v", "Version", "/d", "win10", "/f");
            return prefix;
        }

        // A fresh package folder (a hard-linked copy of the published Launcher) with its Install.xml
        public static string Package(string name, string install, string remove = "", string dir = null)
        {
            dir ??= Path.Combine(Path.GetTempPath(), "launcher-tests", name);
            // cp copies into a folder that exists rather than as it, so the folder goes first,
            // along with what a previous run left in it.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            // cp needs the parent of dir; a dir under the Wine prefix may not have one yet.
            Directory.CreateDirectory(Path.GetDirectoryName(dir));
            Exec("cp", "-al", Path.Combine(Bin, "launcher"), dir);
            // A null install leaves the folder without Install.xml, for cases that run Launcher
            // with none.
            if (install != null)
                File.WriteAllText(Path.Combine(dir, "Install.xml"),
                    $"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Package Name=\"{name}\">\n<Install>{install}</Install>\n<Remove>{remove}</Remove>\n</Package>\n");
            return dir;
        }

        /// <summary>
        /// Name, Type and Args2 go in unescaped, so they must hold no quote, &lt; or &amp;.
        /// </summary>
        public static string Item(string name, string type, string target, string args = "", string args2 = "", string conditions = "") =>
            $"\n<Installer Name=\"{name}\" Type=\"{type}\" Target=\"{SecurityElement.Escape(target)}\" Args=\"{SecurityElement.Escape(args)}\" " +
            $"Args2=\"{args2}\" Enc=\"False\" Conditions=\"{SecurityElement.Escape(conditions)}\" />";

        public static string Mif(string package) => Path.Combine(WinDir, package + ".mif");
        public static string Log(string file) => Path.Combine(WinDir, "logs", file);

        // Launcher.exe in the folder, under Wine: its exit code and all it printed
        public static (int Code, string Output) Run(string dir, params string[] args) =>
            Exec("wine", new[] { Path.Combine(dir, "Launcher.exe") }.Concat(args).ToArray(), check: false);

        // A /? screen: Console.WindowWidth needs a terminal, so Launcher runs under script(1)
        public static string Help(string topic) =>
            Exec("script", "-qec", $"wine {Path.Combine(Bin, "launcher", "Launcher.exe")} /? {topic}", "/dev/null").Output;

        // The folder as Launcher names it: through drive Z:, in lower case
        public static string WinPath(string dir) => ("z:" + dir).Replace('/', '\\').ToLower();

        // The key and its values as `reg query` lists them, or "" where the key is absent
        public static string Reg(string key)
        {
            // reg query exits non-zero on an absent key, so the code is read rather than checked.
            var (code, output) = Exec("wine", new[] { "reg", "query", key, "/s" }, check: false);
            return code == 0 ? output : "";
        }

        public static (int Code, string Output) Exec(string file, params string[] args) => Exec(file, args, check: true);

        public static (int Code, string Output) Exec(string file, string[] args, bool check)
        {
            var start = new ProcessStartInfo(file) { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            // Keeps Wine's debug lines out of the output the tests search.
            start.Environment["WINEDEBUG"] = "-all";
            // Puts the sftmime stub's folder on Wine's search path, where Launcher finds
            // sftmime.exe.
            start.Environment["WINEPATH"] = "Z:" + Path.Combine(Bin, "sftmime").Replace('/', '\\');
            using var process = Process.Start(start);
            // Standard error is drained while standard output is read; reading one to its end
            // first could leave the child blocked on a full pipe of the other.
            var error = process.StandardError.ReadToEndAsync();
            // All of standard output comes first, then all of standard error, not interleaved.
            var output = process.StandardOutput.ReadToEnd() + error.Result;
            process.WaitForExit();
            if (check && process.ExitCode != 0)
                throw new Exception(file + " " + string.Join(" ", args) + " exited " + process.ExitCode + ":\n" + output);
            return (process.ExitCode, output);
        }

        // A small MSI built by wixl: one file, and a registry value that keeps the SOURCELIST msiexec was given
        public static void Msi(string dir, string file, string productCode, string productName, string version)
        {
            var wxs = Path.Combine(dir, file + ".wxs");
            // The installed file is the .wxs itself, so the MSI needs no other payload. Each build
            // gets new UpgradeCode and component GUIDs; only the product code ties two builds
            // together.
            File.WriteAllText(wxs, $@"<Wix xmlns='http://schemas.microsoft.com/wix/2006/wi'>
<Product Id='{productCode}' Name='{productName}' Version='{version}' Manufacturer='Launcher Tests' Language='1033' UpgradeCode='{Guid.NewGuid():B}'>
<Package InstallerVersion='200' Compressed='yes' InstallScope='perMachine'/>
<Media Id='1' Cabinet='p.cab' EmbedCab='yes'/>
<Directory Id='TARGETDIR' Name='SourceDir'><Directory Id='ProgramFiles64Folder'><Directory Id='INSTALLDIR' Name='{productName}'>
<Component Id='C1' Guid='{Guid.NewGuid():B}' Win64='yes'>
<File Id='F1' Source='{file}.wxs' KeyPath='yes'/>
<RegistryValue Root='HKLM' Key='Software\LauncherTests\{productName}' Name='SourceList' Value='[SOURCELIST]' Type='string'/>
</Component></Directory></Directory></Directory>
<Feature Id='Main' Level='1'><ComponentRef Id='C1'/></Feature>
</Product></Wix>");
            // -a x64 matches the Win64 component and ProgramFiles64Folder.
            Exec("wixl", "-a", "x64", "-I", dir, "-o", Path.Combine(dir, file), wxs);
        }
    }
}
