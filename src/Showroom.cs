/*
 * Shows only the showroom car at the index stored as CarIndex in PlayerPrefs, turning every other
 * one off; Instance finds the scene's Showroom on first use and caches it.
 */
using UnityEngine;

/// <summary>
/// Main menu showroom: shows the car chosen with SelectCar.
/// </summary>
public class Showroom : MonoBehaviour
{
    static Showroom _Instance;
    
    public GameObject[] vehicles;
    
    public static Showroom Instance
    {
        get
        {
            if (_Instance == null) _Instance = GameObject.FindObjectOfType<Showroom>();
            return _Instance;
        }
    }
    
    public void SpawnCar(){
        int carIndex = PlayerPrefs.GetInt("CarIndex");
        for(int i = 0; i < vehicles.Length; i++){
            vehicles[i].SetActive(i == carIndex);
        }
    }
}
