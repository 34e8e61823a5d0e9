/*
 * Data only: a note's id, title, body text and sprites.
 */
using System.Collections.Generic;
using UnityEngine;

public class Note : MonoBehaviour
{
    public int id;
    public string title;
    public string body;
    public List<Sprite> sprites;
}
