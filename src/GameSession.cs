/*
 * Keeps static level-selection state for the session. Init must run first, because it creates the
 * played-levels bag that SetCurrentLevel and RandomBagLevel write to. The bag has one slot per
 * level scene. RandomBagLevel draws at random among unplayed levels until every level has been
 * played, then starts over. NextLevel instead steps through levels in order.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameSession {
    private static byte currentLevel;
    private static bool isInitialized = false;
    public static bool inMenus = true;
    private static bool[] playedLevelsBag;

    public static bool IsInitialized() {
        return isInitialized;
    }
    
    public static bool IsInAbilitySelect() {
        return currentLevel!=0;
        
    }
    
    public static void Init() {
        currentLevel = 0;
        isInitialized = true;
        // The build scenes before the first level are left out of the level bag.
        int sceneCount = SceneManager.sceneCountInBuildSettings-Constants.FirstLevelSceneIndex;
        GameSessionHandler.GameIsPaused = false;
        playedLevelsBag = new bool[sceneCount];
    }
    public static byte CurrentLevel() {
        return currentLevel;
    }

    public static int NextLevel() {
        
        int sceneCount = SceneManager.sceneCountInBuildSettings - Constants.FirstLevelSceneIndex;
        // Wraps to 0 after the last level: with 5 levels, level 4 goes to 0.
        currentLevel = (byte)((currentLevel + 1) % (sceneCount));

        return currentLevel;
    }
    
    public static void SetCurrentLevel(byte nextLevel) {
        playedLevelsBag[currentLevel] = true;
        currentLevel = nextLevel;
    }
    
    public static int RandomBagLevel() {
        // The level being left counts as played, so it is not drawn again before the bag resets.
        playedLevelsBag[currentLevel] = true;
        int levelsLeft = 0;
        for (int i = 0; i < playedLevelsBag.Length; i++) {
            if (!playedLevelsBag[i]) {
                levelsLeft++;
            }
        }

        // After reset every level is unplayed again, so levelsLeft counts all of them.
        if (levelsLeft == 0) {
            for (int i = 0; i < playedLevelsBag.Length; i++) {
                playedLevelsBag[i] = false;
            }
            levelsLeft = playedLevelsBag.Length;
        }

        // Random.Range with ints excludes the upper bound, so this picks a position from 0 to
        // levelsLeft - 1 among the unplayed levels.
        int nextLevelIndex = UnityEngine.Random.Range(0, levelsLeft);
        // Walks to the chosen unplayed level. With levels 0 and 2 played in a bag of 4, a draw of
        // 1 skips level 1 and picks level 3.
        for (byte i = 0; i < playedLevelsBag.Length; i++) {
            if (!playedLevelsBag[i]) {
                if (nextLevelIndex == 0) {
                    nextLevelIndex = i;
                    break;
                }
                nextLevelIndex--;
            }
        }

        currentLevel = (byte)nextLevelIndex;

        return currentLevel;
    }
}
