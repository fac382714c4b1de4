/*
 * Saves the picked language index to PlayerPrefs and Settings, refreshes one localized text, then
 * enables the main menu and disables the language menu.
 */
using UnityEngine;

public class LanguageMenu : MonoBehaviour
{
	public Settings settings;
	public MainMenu MainMenu;
	public MainMenu languageMenu;

	public LocalizedText localizationText;

	public void SetLanguage(int language)
	{
		PlayerPrefs.SetInt("Language", language);
		settings.Language = (Language)language;
		localizationText.UpdateText();

		MainMenu.EnableAll();
		languageMenu.DisableAll();
	}
}
