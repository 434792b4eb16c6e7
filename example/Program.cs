using System;

// Starts the game and plays it from commands typed one a line, until quit or the end of input.
var host = new Host();
Console.WriteLine("Game started. Type commands (see README); quit ends.");
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    try
    {
        var shown = host.Run(line);
        if (shown.Length > 0) Console.WriteLine(shown);
    }
    catch (Exception e) when (e is ArgumentException or FormatException or IndexOutOfRangeException or System.Reflection.TargetInvocationException)
    {
        Console.WriteLine(e.Message);
    }
}
