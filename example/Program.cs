// Starts the game and reads one command a line until quit, the end of input or Application.Quit.
using System;

Console.WriteLine("Commands: click NAME, tap NAME, swipe COL ROW DIR, key escape, wait SECONDS, show, quit");
Example.Boot();
string line;
while (!UnityEngine.Application.hasQuit && (line = Console.ReadLine()) != null && line.Trim() != "quit") {
  Console.Write(Example.Run(line));
}
