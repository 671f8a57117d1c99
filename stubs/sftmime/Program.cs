// A plain stand-in for sftmime.exe, the App-V client's command-line tool, which
// is not on these machines: it prints the command it was given and exits 0, or
// 2 (file not found) when the manifest that /manifest names is absent.
using System;
using System.IO;

Console.WriteLine("sftmime " + string.Join(" ", args));
int manifest = Array.IndexOf(args, "/manifest") + 1;
return manifest > 0 && manifest < args.Length && !File.Exists(args[manifest]) ? 2 : 0;
