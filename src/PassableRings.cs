using UnityEngine;

/// <summary>
/// The texture a ring's frame shows once the player has passed through it.
/// </summary>
public class PassableRings : MonoBehaviour
{
    public Texture passedTex;
}
