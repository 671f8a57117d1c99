// A plain stand-in for sftmime.exe, the App-V client's command-line tool, which
// is not on these machines: it prints the command it was given and exits 0.
using System;

Console.WriteLine("sftmime " + string.Join(" ", args));
return 0;
