/*
 * Hooks an ability part receives on entering, exiting and scale changes.
 */
using BoplFixedMath;

public interface IAbilityComponent
{
	void OnEnterAbility();
	void ExitAbility(AbilityExitInfo exitInfo);
	void OnScaleChanged(Fix scaleMultiplier);
}
