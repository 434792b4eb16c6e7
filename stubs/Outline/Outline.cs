// Stand-in for the Outline component (global namespace): keeps its colour and width; it draws nothing.
using UnityEngine;

public class Outline : MonoBehaviour
{
    public Color OutlineColor { get; set; }
    public float OutlineWidth { get; set; }
}
