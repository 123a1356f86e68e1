using System;
using System.IO;

// Starts the game: `dotnet run --project example [--seed N] [--data DIR]`, then one command a line (see README).
int seed = 1;
string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JewelSaga");
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--seed")
    {
        seed = int.Parse(args[i + 1]);
    }
    else if (args[i] == "--data")
    {
        data = args[i + 1];
    }
}
var host = new Host(seed, data);
string line;
while (host.Running && (line = Console.ReadLine()) != null)
{
    Console.Write(host.Run(line));
}
if (host.Running)
{
    Console.Write(host.Run("quit"));
}
