// Stand-in for the Steam platform's SteamUserStats: the app's achievements, achieved ones kept per user in a file under STEAM_STANDIN_DATA.
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks.Data;

namespace Steamworks
{
	/// <summary>
	/// The achievements come from this fixed list rather than from Steam; a trigger is written to
	/// disk at once, under the temp folder's steam-standin when STEAM_STANDIN_DATA is empty, and a
	/// known identifier is written only once.
	/// </summary>
	public static class SteamUserStats
	{
		static readonly string[] identifiers = new string[]
		{
			"WinAGameWith3Dashes",
			"WinAGameAgainstAPlayerWith3Dashes",
			"WinAGameWithoutDoingAnything",
			"PlayAGameWhereEveryoneOnlyPickedBlinkGuns",
			"PlayAGameWhereEveryPlayerSelectedOnlyRANDOM",
			"CloneYourself16Times",
			"GrowthRayYourself",
			"GetAKillWithTheEngineAbility",
			"LandALongRangeArrow",
			"BuildATowerOfMachoSlime",
			"WinAGameWithNoOffensiveAbilities",
			"StayInDrillFormFor10Seconds",
			"MoonwalkLikeABoss",
			"CreateAVeryBigBlackHole",
			"CreateAWhiteHole",
			"create10consecutiveSmokeExplosions",
			"ClearTheTutorialInLessThan9Seconds",
			"HoldAGrenadeUntilItExplodes",
			"KillTwoPlayersAtOnce",
			"KillThreePlayersAtTheSameTime",
			"HaveAGameEndInA4personDraw",
			"Get2KillsRightAfterATimeStopHasEnded",
			"Get2KillsWith1UseOfRock",
			"WinA1v3",
			"Reach100Wins",
			"GustAGrenadeIntoAPlayer",
			"EatAPlayer",
			"Eat3Players",
		};

		public static IEnumerable<Achievement> Achievements
		{
			get
			{
				foreach (string identifier in identifiers)
					yield return new Achievement(identifier);
			}
		}

		internal static bool IsAchieved(string identifier)
		{
			return SteamClient.IsValid && Array.IndexOf(Achieved(), identifier) >= 0;
		}

		internal static bool Trigger(string identifier)
		{
			if (!SteamClient.IsValid || Array.IndexOf(identifiers, identifier) < 0)
				return false;
			if (Array.IndexOf(Achieved(), identifier) < 0)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(StateFile()));
				File.AppendAllLines(StateFile(), new[] { identifier });
			}
			return true;
		}

		static string[] Achieved()
		{
			string file = StateFile();
			return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
		}

		static string StateFile()
		{
			string folder = Environment.GetEnvironmentVariable("STEAM_STANDIN_DATA");
			if (string.IsNullOrEmpty(folder))
				folder = Path.Combine(Path.GetTempPath(), "steam-standin");
			return Path.Combine(folder, "achievements-" + SteamClient.SteamId.Value + ".txt");
		}
	}
}
