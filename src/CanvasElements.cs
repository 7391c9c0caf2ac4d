using UnityEngine;

/// <summary>
/// Marks the gameplay HUD canvas.
/// </summary>
public class CanvasElements : MonoBehaviour
{
}
