using UnityEngine;

/// <summary>
/// Builds the level chosen in the menus: of its levels, only the one of the stored name is active.
/// </summary>
public class SimulatorManager : ALRORIOSingleton<SimulatorManager>
{
    public string currentLevelName;
    public GameObject[] levels;
    
    void Awake(){
        currentLevelName = PlayerPrefs.GetString("SelectedLevelGameObjectName");
        foreach(GameObject level in levels){
            level.SetActive(level.name == currentLevelName);
        }
    }
}
