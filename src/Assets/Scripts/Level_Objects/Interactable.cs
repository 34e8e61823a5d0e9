/*
 * Data only: sprites, a UnityEvent and a sound number for other scripts to use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Interactable : MonoBehaviour
{
    public List<Sprite> sprites;
    public UnityEvent onInteract;
    public int sound;
}
