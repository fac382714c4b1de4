/// <summary>
/// Same order as Settings.languages, the Steam language names.
/// </summary>
public enum Language
{
	EN,
	DE,
	ES,
	FR,
	IT,
	JP,
	KO,
	PL,
	PTBR,
	RU,
	SE,
	TR,
	ZHCN,
	ZHTW
}
