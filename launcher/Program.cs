using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Starts the game as the engine would and runs it: `[input file] [--frames N] [arguments for the game]`. The input file
/// holds timed device events, one a line: `frame device control value` (`30 Gamepad buttonSouth 1`), `#` comments.
/// It stops when the game quits or after N frames (default: 600 after the last event), then prints the players.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		int frames = -1;
		string inputFile = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--frames" && i + 1 < args.Length)
			{
				frames = int.Parse(args[++i], CultureInfo.InvariantCulture);
			}
			else if (args[i] == "--scene" && i + 1 < args.Length)
			{
				Launcher.FirstScene = args[++i];
			}
			else if (inputFile == null && !args[i].EndsWith(".rep") && File.Exists(args[i]))
			{
				inputFile = args[i];
			}
		}
		List<(int frame, string device, string control, float value)> events = inputFile == null ? new List<(int, string, string, float)>() : Read(inputFile);
		if (frames < 0)
		{
			frames = (events.Count == 0 ? 0 : events[events.Count - 1].frame) + 600;
		}

		Launcher.Start(events.Select(e => e.device).Where(d => d.StartsWith("Gamepad")).Distinct().OrderBy(d => d).ToArray());
		int next = 0;
		while (Launcher.Frame < frames && !EngineLoop.QuitRequested)
		{
			for (; next < events.Count && events[next].frame <= Launcher.Frame; next++)
			{
				Launcher.Set(events[next].device, events[next].control, events[next].value);
			}
			Launcher.RunFrames(1);
		}
		Launcher.LogPlayers();
		EngineLoop.Quit();
		return 0;
	}

	// The events in frame order (the file's order within a frame).
	static List<(int frame, string device, string control, float value)> Read(string path)
	{
		List<(int frame, string device, string control, float value)> events = new List<(int, string, string, float)>();
		string[] lines = File.ReadAllLines(path);
		for (int i = 0; i < lines.Length; i++)
		{
			string line = lines[i].Split('#')[0].Trim();
			if (line.Length == 0)
			{
				continue;
			}
			string[] word = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (word.Length != 4 || !int.TryParse(word[0], out int frame) || !float.TryParse(word[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float value)
				|| !(word[1] == "Keyboard" || word[1] == "Mouse" || word[1].StartsWith("Gamepad")))
			{
				throw new FormatException(path + ":" + (i + 1) + ": expected 'frame device control value' with device Keyboard, Mouse or Gamepad..., got '" + lines[i] + "'");
			}
			events.Add((frame, word[1], word[2], value));
		}
		return events.OrderBy(e => e.frame).ToList();
	}
}
