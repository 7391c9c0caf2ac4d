using UnityEngine;

/// <summary>
/// The scene's T, else a new object named after T that holds one.
/// </summary>
public class ALRORIOSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T _I;
    
    public static T I
    {
        get
        {
            if (_I == null) _I = GameObject.FindObjectOfType<T>();
            if (_I == null) _I = new GameObject(typeof(T).Name).AddComponent<T>();
            return _I;
        }
    }
}
