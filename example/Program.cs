// The host's start: boots the game stand-in in this folder and reads commands from standard input.
using System;

Host.Boot(AppContext.BaseDirectory);
string line;
while ((line = Console.ReadLine()) != null && Host.Execute(line.Trim())) { }
