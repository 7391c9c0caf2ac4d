// Stand-in for the analytics service: screen views are logged, nothing is sent.
using UnityEngine;

public class Analytics : MonoBehaviour
{
    public void LogScreenView(string screenName){
        Debug.Log("Analytics: " + screenName);
    }
}
