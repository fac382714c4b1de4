/*
 * Shows a player's portrait and games-won count without any ability choice. Init just calls
 * SetPlayer, which applies the player's material, clears HasAbilitySelectOpenend and writes the
 * score; Update rewrites the score text whenever GamesWon changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AbilitySelectWinner : MonoBehaviour, IAbilitySelectList
{
    [SerializeField] RectTransform rectTrans;
    public RectTransform trans => rectTrans;
    [SerializeField] Image character;
    [SerializeField] TextMeshProUGUI ScoreText;
    
    Player player;
    public void SetCharacterSprite(Sprite sprite) {character.sprite = sprite;}

    public void Init(int playerId) {SetPlayer(playerId);}
    public void SetPlayer(int id)
    {
        player = PlayerHandler.Get().GetPlayer(id);
        this.character.material = player.Color;
        player.HasAbilitySelectOpenend = false;
        ScoreText.text = player.GamesWon.ToString();
    }

    public int GetPlayerId(){return player.Id;}

    void Update()
    {
        if (int.Parse(this.ScoreText.text) != player.GamesWon)
        {
            ScoreText.text = player.GamesWon.ToString();
        }
    }
}
