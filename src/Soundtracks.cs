using UnityEngine;

/// <summary>
/// Marks music sources, which keep playing while the game is paused or over.
/// </summary>
public class Soundtracks : MonoBehaviour
{
}
