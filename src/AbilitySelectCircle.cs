/*
 * Drives one player's circle, which holds a winner view and a loser view and slides vertically
 * along a curve between startPosition and targetPosition. Init ties both views to a player and
 * hides them. SetPlayer then tints the circle's images, texts and buttons in the team's colours
 * and shows one of the two views. While a view is enabled, Update plays the move curve forward and
 * adds a horizontal wiggle; after Disable, Update plays the curve backward.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AbilitySelectCircle : MonoBehaviour
{
    public AbilitySelectController loser;
    public AbilitySelectWinner winner;

    [SerializeField]
    private AnimationCurve moveUpAnim;
    [SerializeField]
    private Vector2 startPosition;
    [SerializeField]
    private Vector2 targetPosition;
    private float timeSinceActivated;
    /// <summary>
    /// Starts large so that, for a wiggle curve ending before this value, the first Wiggle call is
    /// accepted.
    /// </summary>
    private float timeSinceWiggleEvent = 100000;
    [SerializeField]
    private AnimationCurve WiggleAnimation;

    [SerializeField]
    private Image[] FILL_Images;
    [SerializeField]
    private Image[] BORDER_Images;
    [SerializeField]
    private TextMeshProUGUI[] BORDER_Texts;
    [SerializeField]
    private Button[] BORDER_Buttons;

    [SerializeField]
    private TeamColors teamColors;
    public float DelayDifferenceDenominator = 10f;
    public float ShowUpDelay = 1f;

    /// <summary>
    /// Recorded in Init; its x is the base that the wiggle offsets from.
    /// </summary>
    private Vector2 originalPosition;
    public bool isWinner = true;

    [SerializeField]
    private RectTransform rectTrans;

    public void SetCharacterSprite(Sprite sprite)
    {
        loser.SetCharacterSprite(sprite);
        winner.SetCharacterSprite(sprite);
    }

    /// <summary>
    /// A new wiggle starts only after the current one passes the curve's last key, so repeated
    /// calls don't restart it midway. The curve needs at least one key.
    /// </summary>
    public void Wiggle()
    {
        if (timeSinceWiggleEvent > WiggleAnimation.keys[WiggleAnimation.length - 1].time)
        {
            timeSinceWiggleEvent = 0;
        }
    }


    public void SetPlayer(int id, bool isWinner)
    {
        loser.SetPlayer(id);
        winner.SetPlayer(id);

        int team = PlayerHandler.Get().GetPlayer(id).Team;

        for (int i = 0; i < FILL_Images.Length; i++)
        {
            FILL_Images[i].color = teamColors.teamColors[team].fill;
        }
        for (int i = 0; i < BORDER_Images.Length; i++)
        {
            BORDER_Images[i].color = teamColors.teamColors[team].border;
        }
        for (int i = 0; i < BORDER_Buttons.Length; i++)
        {
            ColorBlock c = BORDER_Buttons[i].colors;
            c.normalColor = teamColors.teamColors[team].border;
            BORDER_Buttons[i].colors = c;
        }
        for (int i = 0; i < BORDER_Texts.Length; i++)
        {
            BORDER_Texts[i].color = teamColors.teamColors[team].border;
        }

        if (isWinner)
        {
            winner.enabled = true;
            loser.enabled = false;
            winner.gameObject.SetActive(true);
            loser.gameObject.SetActive(false);
        }
        else
        {
            loser.enabled = true;
            winner.enabled = false;
            loser.gameObject.SetActive(true);
            winner.gameObject.SetActive(false);
        }

        // The start time depends on horizontal position, which staggers the circles. With x = 5,
        // denominator 10 and delay 1 it is -0.5, so the curve reaches time 0 half a second later;
        // circles further right start further along.
        timeSinceActivated = trans.anchoredPosition.x / DelayDifferenceDenominator - ShowUpDelay;
    }

    /// <summary>
    /// With both views disabled IsDisabled is true, so Update runs the move curve backward from 1 -
    /// x / denominator; with x = 5 and denominator 10 that is 0.5. The next Update overwrites the y
    /// snap with the curve's value.
    /// </summary>
    public void Disable()
    {
        loser.FinishAnimation();
        loser.enabled = false;
        winner.enabled = false;
        trans.anchoredPosition = new Vector2(trans.anchoredPosition.x, startPosition.y);

        //shorter delay
        timeSinceActivated = 1 + -(trans.anchoredPosition.x) / DelayDifferenceDenominator;
    }

    // Are this circle empty or not
    public bool IsDisabled()
    {
        return !winner.enabled && !loser.enabled;
    }

    public int GetPlayerId()
    {
        return loser.GetPlayerId();
    }

    /// <summary>
    /// Must run before the circle is shown, since Update's wiggle uses the position recorded here.
    /// </summary>
    public void Init(int playerId, bool isWinner)
    {
        winner.Init(playerId);
        loser.Init(playerId);
        loser.enabled = false;
        winner.enabled = false;
        this.isWinner = isWinner;

        winner.gameObject.SetActive(false);
        loser.gameObject.SetActive(false);

        timeSinceActivated = 0;
        originalPosition = rectTrans.anchoredPosition;

        int team = PlayerHandler.Get().GetPlayer(playerId).Team;
    }
    public RectTransform trans { get { return rectTrans; } }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Counting down replays the move curve in reverse while the circle is empty.
        if (IsDisabled())
        {
            Vector2 current = Vector2.Lerp(startPosition, targetPosition, moveUpAnim.Evaluate(timeSinceActivated));
            trans.anchoredPosition = new Vector2(trans.anchoredPosition.x, current.y);
            timeSinceActivated -= Time.deltaTime;
            return;
        }

        float xPos = originalPosition.x + WiggleAnimation.Evaluate(timeSinceWiggleEvent);
        Vector2 currentwiggle = Vector2.Lerp(startPosition, targetPosition, moveUpAnim.Evaluate(timeSinceActivated));
        trans.anchoredPosition = new Vector2(xPos, currentwiggle.y);

        timeSinceActivated += Time.deltaTime;
        timeSinceWiggleEvent += Time.deltaTime;
    }
}
