using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SelectPartsTests
{
	// The game from the menu to character select with the given number of ability slots; the keyboard player joins box 1.
	static CharacterSelectBox JoinWithTheKeyboard(int numberOfAbilities)
	{
		TestGame.Reset();
		PlayerPrefs.SetInt("NumberOfAbilities", numberOfAbilities);
		// A keyboard joins only while a free gamepad is connected.
		Launcher.Start("Gamepad");
		Launcher.RunFrames(5);
		TestGame.Press("Keyboard", "enter");
		Launcher.RunFrames(70);
		Assert.Equal("CharacterSelect", SceneManager.GetActiveScene().name);
		TestGame.Press("Keyboard", "space");
		return Object.FindObjectOfType<CharacterSelectHandler>().characterSelectBoxes[0];
	}

	static bool Locked(CharacterSelectBox box, int row)
	{
		return ((SelectAbility)box.selectables[row]).abilityIconLockRenderer.enabled;
	}

	[Fact]
	public void TheLockShowsOnlyOnAnAbilityOutsideTheDemoList()
	{
		CharacterSelectBox box = JoinWithTheKeyboard(3);
		Assert.Equal(CharSelectMenu.select, box.menuState);
		// Right after the join the slots hold demo abilities and none is highlighted yet.
		Assert.False(Locked(box, 2) || Locked(box, 3) || Locked(box, 4));

		// Down to the top slot (Dash), then right past the last demo ability (Roll) to the first of the full game.
		TestGame.Press("Keyboard", "downArrow");
		for (int i = 0; i < 7; i++)
		{
			TestGame.Press("Keyboard", "rightArrow");
		}
		Assert.False(Locked(box, 2));
		TestGame.Press("Keyboard", "rightArrow");
		Assert.True(Locked(box, 2));
		TestGame.Press("Keyboard", "leftArrow");
		Assert.False(Locked(box, 2));
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}

	[Fact]
	public void ASlotMarkStaysOnlyWhereTheNumberOfAbilitiesUsesTheSlot()
	{
		CharacterSelectBox box = JoinWithTheKeyboard(2);
		DisableIfNotEnoughAbilitesAreEnabled[] marks = box.GetComponentsInChildren<DisableIfNotEnoughAbilitesAreEnabled>(true);
		Assert.Equal(new[] { 0, 1, 2 }, marks.Select(m => m.AbilityNumber));
		Assert.Equal(new[] { true, true, false }, marks.Select(m => m.gameObject.activeSelf));
		Assert.DoesNotContain(TestGame.Log, l => l.StartsWith("Exception:"));
	}
}
