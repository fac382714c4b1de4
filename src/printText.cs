/*
 * Copies the attached TextMeshPro label's text into Constants.version on Awake, then logs it on
 * Start.
 */
using UnityEngine;
using TMPro;

public class printText : MonoBehaviour
{
    void Awake()
    {
        TextMeshProUGUI tm = GetComponent<TextMeshProUGUI>();
        Constants.version = tm.text;
    }

    void Start()
    {
        TextMeshProUGUI tm = GetComponent<TextMeshProUGUI>();
        print("entered Main menu on patch:" + tm.text);
    }
}
