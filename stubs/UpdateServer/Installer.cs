// A stand-in for the update installer, for trying the client's update on Linux. The client starts
// the downloaded installer as it quits, with the installer's switches /SILENT /SP- /DIR="<program
// folder>"; Mono runs this managed .exe for it. It installs nothing: it prints the arguments and
// appends them to installer-ran.txt in the /DIR folder (the current folder without one).

using System;
using System.IO;

static class Installer
{
	private static void Main(string[] args)
	{
		string line = DateTime.Now.ToString("s") + " stand-in installer started with: " + string.Join(" ", args);
		string folder = ".";
		foreach (string arg in args)
		{
			if (arg.StartsWith("/DIR=", StringComparison.OrdinalIgnoreCase))
			{
				folder = arg.Substring(5).Trim('"');
			}
		}
		Console.WriteLine(line);
		File.AppendAllText(Path.Combine(folder, "installer-ran.txt"), line + Environment.NewLine);
	}
}
