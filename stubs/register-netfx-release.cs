// Stubs script (run by start-server.sh with Mono's `csharp`): writes the .NET Framework release
// into Mono's registry, as the framework's installer does on Windows, so that Program.Main's
// framework check finds it. 528040 is the release number of .NET Framework 4.8.
using Microsoft.Win32;

using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
{
    key.SetValue("Release", 528040);
    print("Registered .NET Framework release " + key.GetValue("Release") + " in " + key.Name);
}
