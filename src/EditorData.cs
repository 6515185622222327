/*
 * Component that stores one public rectangle, initially at (5, 5) and sized 50 by 50.
 */
using UnityEngine;
using UnityEngine.Sprites;


public class EditorData : MonoBehaviour
{
    public Rect rect = new Rect(5, 5, 50, 50);
}
