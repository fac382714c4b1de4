/*
 * Slides a group of UI prompts between their resting places and a spot shifted by StartingYOffset,
 * driven by one AnimationCurve. Awake records each element's resting anchored position and then
 * shifts it; Update sets each position to rest plus the offset scaled by the curve. The A text and
 * the boxes repeat on a loop with a staggered start, while the select-abilities text plays once.
 */
using UnityEngine;

public class SelectYourAbilities : MonoBehaviour
{
    [SerializeField] Vector2 StartingYOffset = Vector3.up * 100;
    [SerializeField] float delay = 0.5f;
    [SerializeField] float selectAbilitiesTextDelay = 0.2f;
    [SerializeField] float selectAbilitiesTextLifeSpan = 3f;
    [SerializeField] float serialDelay = 0.3f;
    [SerializeField] float timeVisible = 5;
    [SerializeField] float timeInvisible = 7;
    [SerializeField] RectTransform SelectAbilitiesText;
    [SerializeField] RectTransform AText;
    [SerializeField] RectTransform UseAbilityText;
    [SerializeField] RectTransform[] bigBlueBox;

    [SerializeField] AnimationCurve curve;

    private Vector2 selectAbilitiesPos;
    private Vector2 pos_SelectAbilitiesText;
    private Vector2 pos_AText;
    private Vector2 pos_UseAbilityText;
    private Vector2[] pos_bigBlueBox;

    void Awake()
    {
        pos_bigBlueBox = new Vector2[bigBlueBox.Length];

        pos_SelectAbilitiesText = SelectAbilitiesText.anchoredPosition;
        pos_AText = AText.anchoredPosition;
        pos_UseAbilityText = UseAbilityText.anchoredPosition;

        for(int i = 0; i < pos_bigBlueBox.Length; ++i)
        {
            pos_bigBlueBox[i] = bigBlueBox[i].anchoredPosition;
        }

        SelectAbilitiesText.anchoredPosition += StartingYOffset;
        AText.anchoredPosition += StartingYOffset;
        UseAbilityText.anchoredPosition += StartingYOffset;

        for (int i = 0; i < pos_bigBlueBox.Length; ++i)
        {
            bigBlueBox[i].anchoredPosition += StartingYOffset;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // k is one slide plus five serial delays: with the curve ending at 0.5 and serialDelay
        // 0.3, k is 2.0 and a loop with the default times lasts 2 * 2 + 5 + 7 = 16 s.
        float k = curve.keys[curve.length - 1].time + (serialDelay * 5);
        float time = (Time.timeSinceLevelLoad - delay) % (2 * k + (timeVisible + timeInvisible));
        // C#'s % keeps the dividend's sign, so time is negative only during the initial delay.
        if (time < 0)
        {
            time = 0f;
        }
        else if (time >= 2 * k + timeVisible)
        {
            time = 0;
        }
        else if (time >= k)
        {
            // The argument counts down from timeVisible to 0, so the curve plays backwards; with k
            // 2 and timeVisible 5 it is 3 at 4 s, 1 at 6 s and 0 from 7 s.
            time = Mathf.Max(k + timeVisible - time, 0);
        }
        AText.anchoredPosition = pos_AText + StartingYOffset * curve.Evaluate(time - serialDelay);
        for (int i = 0; i < pos_bigBlueBox.Length; ++i)
        {
            bigBlueBox[i].anchoredPosition = pos_bigBlueBox[i] + StartingYOffset * curve.Evaluate(time - serialDelay * 2);
        }

        // No modulo here, so this text slides in and out once per level load.
        time = Time.timeSinceLevelLoad - selectAbilitiesTextDelay;
        if (time < 0)
        {
            time = 0f;
        }
        else if(time >= 2 * k + selectAbilitiesTextLifeSpan)
        {
            time = 0;
        }
        else if (time >= k)
        {
            time = Mathf.Max(k + selectAbilitiesTextLifeSpan - time, 0);
        }
        SelectAbilitiesText.anchoredPosition = pos_SelectAbilitiesText + StartingYOffset * curve.Evaluate(time);
    }
}
