/*
 * Uses the lowercased starting text of a TextMeshProUGUI or TextMesh as a lookup key and writes
 * its translation for the current Settings language. Update repeats this whenever the language
 * differs from the one last applied. For TextMeshProUGUI, it also sets bold or normal style and
 * swaps in the table's font unless ignoreFontChange is set.
 */
using UnityEngine;
using TMPro;

public class LocalizedText : MonoBehaviour
{
	private string enText;
	Language currentLanguage;
	TextMeshProUGUI textToLocalize;
	TextMesh textToLocalize2;

	public static LocalizationTable localizationTable;

	public bool useFontWithStroke = false;
	public bool ignoreFontChange;
	void Awake()
	{
		textToLocalize = GetComponent<TextMeshProUGUI>();
		textToLocalize2 = GetComponent<TextMesh>();

		if(textToLocalize)
			enText = textToLocalize.text.ToLower();
		// If both components are present, the TextMesh text becomes the key.
		if(textToLocalize2)
			enText = textToLocalize2.text.ToLower();
	}

	public void UpdateText()
	{
		TMP_FontAsset font = localizationTable.GetFont(Settings.Get().Language, useFontWithStroke);

		currentLanguage = Settings.Get().Language;

		if(textToLocalize != null && !useFontWithStroke)
		{
			// Chinese and Japanese text is set to normal; other languages, and any text using the
			// stroke font, are set to bold.
			if(currentLanguage == Language.ZHCN|| currentLanguage == Language.ZHTW || currentLanguage == Language.JP)
			{
				textToLocalize.fontStyle = FontStyles.Normal;
			}
			else
			{
				textToLocalize.fontStyle = FontStyles.Bold;
			}
		}else if(textToLocalize != null)
		{
			textToLocalize.fontStyle = FontStyles.Bold;
		}

		if(textToLocalize != null)
			textToLocalize.text = localizationTable.GetText(enText, Settings.Get().Language);
		else
			textToLocalize2.text = localizationTable.GetText(enText,Settings.Get().Language);

		if(!ignoreFontChange && textToLocalize != null && textToLocalize.font != font)
		{
			textToLocalize.font = font;
		}
			 
	}

	void Start()
	{
		UpdateText();
	}

	void Update()
    {
        if(currentLanguage != Settings.Get().Language)
		{
			UpdateText();
		}
    }
}
