/// <summary>
/// A player's panel on the results screen: either the editable ability list or the winner's
/// score-only panel.
/// </summary>
public interface IAbilitySelectList
{
}
