/*
 * Pairs a name with a sprite, an optional game object and an offensive flag, and keeps these pairs
 * in an asset list that looks entries up by name, by sprite or by index.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct NamedSprite {
    public string name;
    public Sprite sprite;
    public GameObject associatedGameObject;

    public bool isOffensiveAbility;

    public NamedSprite(string name, Sprite sprite, GameObject go, bool isOffensiveAbility) {
        this.name = name;
        this.sprite = sprite;
        this.associatedGameObject = go;
        this.isOffensiveAbility = isOffensiveAbility;
    }

    /// <summary>
    /// This overload leaves `associatedGameObject` null.
    /// </summary>
    public NamedSprite(string name, Sprite sprite, bool isOffensiveAbility) {
        this.name = name;
        this.sprite = sprite;
        this.associatedGameObject = null;
        this.isOffensiveAbility = isOffensiveAbility;
    }
}

[CreateAssetMenu(fileName = "SpriteList", menuName = "Custom/SpriteList", order = 1)]
public class NamedSpriteList : ScriptableObject {

    [SerializeField]
    public List<NamedSprite> sprites;

    public Sprite FindSprite(string name) {
        // `List.Find` returns a default struct when nothing matches, so an unknown name yields a
        // null sprite rather than an error.
        return sprites.Find(x => x.name == name).sprite;
    }

    /// <summary>
    /// The first match wins if names repeat, and -1 means absent.
    /// </summary>
    public int IndexOf(string name) {
        for (int i = 0; i < sprites.Count; i++) {
            if (sprites[i].name == name) {
                return i;
            }
        }
        return -1;
    }

    public int IndexOf(Sprite sprite) {
        for (int i = 0; i < sprites.Count; i++) {
            if (sprites[i].sprite == sprite) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// There is no range check, so a bad index throws from the list.
    /// </summary>
    public Sprite GetSprite(int index) {
        return sprites[index].sprite;
    }
}
