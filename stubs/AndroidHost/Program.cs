// Stands in for the Android phone: starts the app in this process (stubs/Android plays the OS) and
// turns stdin lines into screen commands. Usage: dotnet run --project stubs/AndroidHost [-- --manufacturer Honeywell]
// Screen output goes to stdout; the app's own console output (logs) goes to stderr.
using System.Reflection;

string manufacturer = "Google", app = "AlvoTia";
for (int i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--manufacturer") manufacturer = args[++i];
    else if (args[i] == "--app") app = args[++i];
}
var screenOut = Console.Out;
Console.SetOut(Console.Error);
var screen = await Android.Launcher.Start(Assembly.Load(app), manufacturer, screenOut);
string line;
while (!screen.Quit && (line = Console.ReadLine()) != null)
{
    if (Console.IsInputRedirected) screenOut.WriteLine("> " + line);
    await screen.Run(line);
}
