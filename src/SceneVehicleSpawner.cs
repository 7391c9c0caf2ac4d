using UnityEngine;

/// <summary>
/// Puts a copy of the car chosen in the main menu at this object's position and rotation.
/// </summary>
public class SceneVehicleSpawner : MonoBehaviour
{
    static SceneVehicleSpawner _Instance;
    
    public enum GameType { freeRideMode, highwayMode, trafficMode }
    public GameType _gameType;
    
    public GameObject[] vehicles;
    
    public static SceneVehicleSpawner Instance
    {
        get
        {
            if (_Instance == null) _Instance = GameObject.FindObjectOfType<SceneVehicleSpawner>();
            return _Instance;
        }
    }
    
    void Start(){
        GameObject vehicle = Instantiate(vehicles[PlayerPrefs.GetInt("CarIndex")], transform.position, transform.rotation);
        GameManager.I.playerObject = vehicle;
    }
}
