/*
 * Holds the one TextMeshPro text that a speech bubble shows its words in.
 */
using TMPro;
using UnityEngine;

public class SpeechBubble : MonoBehaviour
{
    public TextMeshProUGUI text;
}
