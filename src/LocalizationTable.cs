/*
 * Stores per-language string tables and font assets as a Unity asset that can be created from the
 * editor's Create menu. Text is translated by key. The English string is looked up in en, and the
 * string at the same index in the requested language's array is returned. If no match is found,
 * the English text is returned instead. GetFont maps each Language to one of five font families,
 * with or without a stroke variant.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LocalizationTable",menuName = "Dynaslimes/Localization",order = 1)]
public class LocalizationTable : ScriptableObject
{
    /// <summary>
    /// This is the key column for every lookup. Each other language array must keep its
    /// translations at the same indices as en, so inserting or removing an entry here needs the
    /// same change in every array.
    /// </summary>
    public string[] en;
    public string[] jp;
    public string[] ko;
    public string[] fr;
    public string[] it;
    public string[] de;
    public string[] es;
    public string[] ptbr;
    public string[] ru;
    public string[] tr;
    public string[] se;
    public string[] zhcn;
    public string[] zhtw;
    public string[] pl;

    /// <summary>
    /// Only five font families exist, and GetFont decides which languages share each one. Adding a
    /// language therefore needs a case there as well as a string array.
    /// </summary>
    public TMPro.TMP_FontAsset jpFontAsset;
    public TMPro.TMP_FontAsset jpFontAsset_stroke;
    
    public TMPro.TMP_FontAsset enFontAsset;
    public TMPro.TMP_FontAsset enFontAsset_stroke;
    
    public TMPro.TMP_FontAsset plFontAsset;
    public TMPro.TMP_FontAsset plFontAsset_stroke;
    
    public TMPro.TMP_FontAsset chinese_koreanAsset;
    public TMPro.TMP_FontAsset chinese_koreanAsset_stroke;
    
    public TMPro.TMP_FontAsset russian_Asset;
    public TMPro.TMP_FontAsset russian_Asset_stroke;

    /// <summary>
    /// Both switches map the same way. EN, FR, IT, DE, ES, SE and any unlisted value use the en
    /// font. PTBR, TR and PL use the pl font. KO, ZHCN and ZHTW share the chinese_korean font. JP
    /// and RU each have their own. The flag only picks the _stroke twin from the same family.
    /// </summary>
    public TMPro.TMP_FontAsset GetFont(Language lang, bool useFontWithStroke = false)
    {
        if (useFontWithStroke)
        {
            switch (lang)
            {
                case Language.EN:
                    return enFontAsset_stroke;
                case Language.JP:
                    return jpFontAsset_stroke;
                case Language.KO:
                    return chinese_koreanAsset_stroke;
                case Language.FR:
                    return enFontAsset_stroke;
                case Language.IT:
                    return enFontAsset_stroke;
                case Language.DE:
                    return enFontAsset_stroke;
                case Language.ES:
                    return enFontAsset_stroke;
                case Language.PTBR:
                    return plFontAsset_stroke;
                case Language.RU:
                    return russian_Asset_stroke;
                case Language.TR:
                    return plFontAsset_stroke;
                case Language.SE:
                    return enFontAsset_stroke;
                case Language.ZHCN:
                    return chinese_koreanAsset_stroke;
                case Language.ZHTW:
                    return chinese_koreanAsset_stroke;
                case Language.PL:
                    return plFontAsset_stroke;
                default:
                    return enFontAsset_stroke;
            }
        }
        else
        {
            switch (lang)
            {
                case Language.EN:
                    return enFontAsset;
                case Language.JP:
                    return jpFontAsset;
                case Language.KO:
                    return chinese_koreanAsset;
                case Language.FR:
                    return enFontAsset;
                case Language.IT:
                    return enFontAsset;
                case Language.DE:
                    return enFontAsset;
                case Language.ES:
                    return enFontAsset;
                case Language.PTBR:
                    return plFontAsset;
                case Language.RU:
                    return russian_Asset;
                case Language.TR:
                    return plFontAsset;
                case Language.SE:
                    return enFontAsset;
                case Language.ZHCN:
                    return chinese_koreanAsset;
                case Language.ZHTW:
                    return chinese_koreanAsset;
                case Language.PL:
                    return plFontAsset;
                default:
                    return enFontAsset;
            }
        }
    }

    /// <summary>
    /// EN returns the input straight away without searching, so no warning is ever logged for
    /// English. Values without a case also return the English text.
    /// </summary>
    public string GetText(string enText, Language lang)
    {
        switch(lang)
        {
            case Language.EN:
                return enText;
            case Language.JP:
                return getText(enText, jp);
            case Language.KO:
                return getText(enText, ko);
            case Language.FR:
                return getText(enText, fr);
            case Language.IT:
                return getText(enText, it);
            case Language.DE:
                return getText(enText, de);
            case Language.ES:
                return getText(enText, es);
            case Language.PTBR:
                return getText(enText, ptbr);
            case Language.RU:
                return getText(enText, ru);
            case Language.TR:
                return getText(enText, tr);
            case Language.SE:
                return getText(enText, se);
            case Language.ZHCN:
                return getText(enText, zhcn);
            case Language.ZHTW:
                return getText(enText, zhtw);
            case Language.PL:
                return getText(enText, pl);
            default:
                return enText;
        }
    }

    private string getText(string enText, string[] languageArray)
    {
        // The search is bounded by the target array's length but reads en at the same index, so en
        // needs at least as many entries. With en {Play, Quit} and fr {Jouer, Quitter}, Quit
        // matches at i = 1 and returns Quitter. Matching is exact and case-sensitive, and the
        // first match wins when a key is duplicated.
        for(int i = 0; i < languageArray.Length; i++)
        {
            if (enText.Equals(en[i]))
            {
                return languageArray[i];
            }
        }

        // A missing key falls back to the English text instead of failing, so the UI still shows
        // something.
        Debug.LogWarning("no translation found for text: " + enText);

        return enText;
    }
}
