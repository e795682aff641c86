// Stand-in phone: starts the app headless and reads the person's commands, one a line.
using TE.Host;

var appData = Environment.GetEnvironmentVariable("TE_APP_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "app-data");
var commands = new Commands(Phone.Start(Path.GetFullPath(appData)));
Console.WriteLine("ready: show, go ROUTE, back, set PROPERTY VALUE, tap COMMAND|TOOLBAR|BUTTON [INDEX], touch INDEX, hold INDEX, link URL, push TEXT, web URL, theme light|dark, wait SECONDS, quit");
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine($"> {line}");
    if (!commands.Execute(line)) break;
}
