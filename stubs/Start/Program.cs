// Stand-in for starting the game with MelonLoader: one session, one command a line from standard input.
using System;

var session = new Session();
Console.Write(session.Started);
for (string line; (line = Console.ReadLine()) != null;)
{
    Console.WriteLine("> " + line);
    if (line.Trim() == "quit") break;
    Console.Write(session.Run(line));
}
