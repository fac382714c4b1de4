using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

/// <summary>
/// The assets the engine would load from the project: made at each start, as prefabs and loaded assets, from the data
/// files in Data/ (the ability table, the localisation table, the sound and song names) with blank art.
/// </summary>
public static class GameAssets
{
	// The ability table: entry i is ability id i. Full and demo lists (src/DLC.cs picks one); the demo entries come first.
	public static NamedSpriteList AbilityIcons;
	public static NamedSpriteList AbilityIconsDemo;
	public static PlayerColors PlayerColors;
	public static TeamColors TeamColors;
	public static Settings Settings;
	public static LocalizationTable LocalizationTable;
	public static Sound[] Sounds;
	public static Song[] Songs;
	public static Song MenuSong;
	public static Sprite BlankSprite;

	public static string DataPath => Path.Combine(AppContext.BaseDirectory, "Data");

	public static void Build()
	{
		using (EngineLoop.PrefabScope())
		{
			BlankSprite = NewSprite();
			Settings = ScriptableObject.CreateInstance<Settings>();
			LocalizationTable = LoadLocalizationTable();
			// Before the ability table: the Beam prefab holds the player colours.
			PlayerColors = MakePlayerColors();
			LoadAbilityTable();
			LoadAudio();
			TeamColors = MakeTeamColors();
		}
	}

	// A sprite of its own over a blank 1x1 texture (sprites are told apart by identity, e.g. ability icons).
	public static Sprite NewSprite()
	{
		return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
	}

	// The file's lines other than blank ones and # comments, split at the separator.
	static IEnumerable<string[]> Rows(string file, char separator = '\t')
	{
		foreach (string line in File.ReadAllLines(Path.Combine(DataPath, file)))
		{
			if (line.Trim().Length > 0 && !line.StartsWith("#"))
			{
				yield return line.Split(separator);
			}
		}
	}

	static void LoadAbilityTable()
	{
		AbilityIcons = ScriptableObject.CreateInstance<NamedSpriteList>();
		AbilityIconsDemo = ScriptableObject.CreateInstance<NamedSpriteList>();
		AbilityIcons.sprites = new List<NamedSprite>();
		AbilityIconsDemo.sprites = new List<NamedSprite>();
		foreach (string[] row in Rows("abilities.txt"))
		{
			NamedSprite entry = new NamedSprite(row[0], NewSprite(), AbilityPrefabs.Build(row[0]), row[1] == "1");
			AbilityIcons.sprites.Add(entry);
			if (row[2] == "1")
			{
				AbilityIconsDemo.sprites.Add(entry);
			}
		}
	}

	// The first row names the columns: the table's language fields (en, jp, ko, ...).
	static LocalizationTable LoadLocalizationTable()
	{
		LocalizationTable table = ScriptableObject.CreateInstance<LocalizationTable>();
		List<string[]> rows = new List<string[]>(Rows("localization.tsv"));
		for (int c = 0; c < rows[0].Length; c++)
		{
			string[] column = new string[rows.Count - 1];
			for (int r = 1; r < rows.Count; r++)
			{
				column[r - 1] = rows[r][c];
			}
			Serialized.Set(table, rows[0][c], column);
		}
		foreach (string font in new[] { "jpFontAsset", "enFontAsset", "plFontAsset", "chinese_koreanAsset", "russian_Asset" })
		{
			Serialized.Set(table, font, Font(font));
			Serialized.Set(table, font + "_stroke", Font(font + "_stroke"));
		}
		return table;
	}

	static TMP_FontAsset Font(string name)
	{
		TMP_FontAsset font = ScriptableObject.CreateInstance<TMP_FontAsset>();
		font.name = name;
		return font;
	}

	static void LoadAudio()
	{
		List<Sound> sounds = new List<Sound>();
		List<Song> songs = new List<Song>();
		foreach (string[] word in Rows("audio.txt", ' '))
		{
			if (word[0] == "sound")
			{
				Sound sound = new Sound { name = word[1], clip = Clip(word[1], 0.5f) };
				sound.loop = Array.IndexOf(word, "loop") > 1;
				sounds.Add(sound);
			}
			else
			{
				Song song = new Song { intro = Clip(word[1] + "_intro", 4), songLoop = Clip(word[1] + "_loop", 60) };
				if (word[0] == "menusong")
				{
					MenuSong = song;
				}
				else
				{
					songs.Add(song);
				}
			}
		}
		Sounds = sounds.ToArray();
		Songs = songs.ToArray();
	}

	// A silent clip of the given length.
	static AudioClip Clip(string name, float seconds)
	{
		return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
	}

	static PlayerColors MakePlayerColors()
	{
		string[] names = { "yellow", "blue", "red", "green", "pink", "orange", "purple", "black" };
		Color[] colors = { new Color(1f, 0.85f, 0.2f), new Color(0.2f, 0.5f, 1f), new Color(0.95f, 0.25f, 0.25f), new Color(0.3f, 0.85f, 0.35f), new Color(1f, 0.5f, 0.8f), new Color(1f, 0.55f, 0.1f), new Color(0.6f, 0.3f, 0.9f), new Color(0.15f, 0.15f, 0.15f) };
		PlayerColors playerColors = ScriptableObject.CreateInstance<PlayerColors>();
		playerColors.playerColors = new PlayerColor[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			Material player = new Material(Shader.Find("Slime")) { name = names[i] + "Slime" };
			player.color = colors[i];
			player.SetColor("_ShadowColor", Shade(colors[i], 0.7f));
			Material ui = new Material(player) { name = names[i] + "SlimeUI" };
			playerColors.playerColors[i] = new PlayerColor { colorIndex = i, playerMaterial = player, uiMaterial = ui };
		}
		return playerColors;
	}

	static TeamColors MakeTeamColors()
	{
		Color[] fills = { new Color(1f, 0.6f, 0.2f), new Color(0.3f, 0.6f, 1f), new Color(0.4f, 0.85f, 0.4f), new Color(0.9f, 0.4f, 0.9f) };
		TeamColors teamColors = ScriptableObject.CreateInstance<TeamColors>();
		teamColors.teamColors = new TeamColor[fills.Length];
		for (int i = 0; i < fills.Length; i++)
		{
			teamColors.teamColors[i] = new TeamColor { fill = fills[i], border = Shade(fills[i], 0.6f), saturated = Shade(fills[i], 1.2f) };
		}
		return teamColors;
	}

	static Color Shade(Color c, float f)
	{
		return new Color(Mathf.Clamp01(c.r * f), Mathf.Clamp01(c.g * f), Mathf.Clamp01(c.b * f));
	}
}
