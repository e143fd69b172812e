using System;
using System.IO;
using Causality.Host;

// Does Unity's part: loads the first scene (or the level editor's with --editor), then reads commands from standard input.
var save = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-save");
bool editor = false;
for (int i = 0; i < args.Length; i++)
{
	if (args[i] == "--save" && i + 1 < args.Length) save = args[++i];
	else if (args[i] == "--editor") editor = true;
}
HostRunner.Start(save, editor);
HostRunner.Wait(HostRunner.CommandGap);
string line;
while ((line = Console.ReadLine()) != null)
{
	try { if (!HostRunner.Run(line)) break; }
	catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) { Console.WriteLine("Bad command: " + line); }
}
Console.WriteLine("Quit");
