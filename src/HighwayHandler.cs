using UnityEngine;

/// <summary>
/// Highway scene settings: popup texts, near-miss and boost sounds, and the traffic cars' layer.
/// </summary>
public class HighwayHandler : MonoBehaviour
{
    static HighwayHandler _Instance;
    
    public string[] crashTexts, nearMissTexts;
    public AudioClip[] nearMissClips;
    public AudioClip boostClip;
    public LayerMask trafficCarsLayer;
    
    public static HighwayHandler Instance
    {
        get
        {
            if (_Instance == null) _Instance = GameObject.FindObjectOfType<HighwayHandler>();
            return _Instance;
        }
    }
}
