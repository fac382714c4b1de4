// Stand-in for the engine's UnityEngine.Application: the data folder (GAME_DATA_PATH), quitting and opening links.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Directory.GetCurrentDirectory(), "gamedata");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static int targetFrameRate { get; set; } = -1;

		public static void Quit()
		{
			EngineLoop.QuitRequested = true;
		}

		// Nothing is opened here; the link is written to the log.
		public static void OpenURL(string url)
		{
			EngineLoop.Log("OpenURL: " + url);
		}
	}
}
