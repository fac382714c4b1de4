// Stand-in for the engine's UnityEngine.PlayerPrefs: integer keys kept in playerprefs.txt under persistentDataPath, written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, int> values;
		static string loadedFrom;

		static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

		// One key a line: key and value separated by a tab.
		static Dictionary<string, int> Values
		{
			get
			{
				string path = FilePath;
				// A changed persistentDataPath makes the keys load again from the new file.
				if (values != null && loadedFrom == path)
				{
					return values;
				}
				values = new Dictionary<string, int>();
				loadedFrom = path;
				if (File.Exists(path))
				{
					foreach (string line in File.ReadAllLines(path))
					{
						string[] parts = line.Split('\t');
						if (parts.Length == 2)
						{
							values[parts[0]] = int.Parse(parts[1], CultureInfo.InvariantCulture);
						}
					}
				}
				return values;
			}
		}

		/// <summary>
		/// Rewrites the whole file on every call, where Unity keeps changes in memory until Save or
		/// quit.
		/// </summary>
		public static void SetInt(string key, int value)
		{
			Values[key] = value;
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, int> kv in values)
			{
				sb.Append(kv.Key).Append('\t').Append(kv.Value.ToString(CultureInfo.InvariantCulture)).Append('\n');
			}
			File.WriteAllText(loadedFrom, sb.ToString());
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Values.TryGetValue(key, out int v) ? v : defaultValue;
		}
	}
}
