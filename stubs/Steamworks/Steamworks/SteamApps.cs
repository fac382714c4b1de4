// Stand-in for the Steam platform's SteamApps: the game language comes from STEAM_STANDIN_LANGUAGE.
using System;

namespace Steamworks
{
	public static class SteamApps
	{
		public static string GameLanguage
		{
			get
			{
				string language = Environment.GetEnvironmentVariable("STEAM_STANDIN_LANGUAGE");
				return string.IsNullOrEmpty(language) ? "english" : language;
			}
		}
	}
}
