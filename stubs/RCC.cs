// Stand-in for the car physics package: only the members that src/ calls. It does not drive the
// car; the host moves its Rigidbody.
using UnityEngine;

public class RCCCarControllerV2 : MonoBehaviour
{
    public float speed, maxspeed, engineTorque;
    public bool canControl = true;
    
    void Update(){
        // km/h
        speed = GetComponent<Rigidbody>().velocity.magnitude * 3.6f;
    }
    
    public void StartEngineSound(){
        GetComponent<AudioSource>().Play();
    }
    
    void DisableController(){
        canControl = false;
    }
}

public class RCCSkidmarks : MonoBehaviour
{
}

public class RCCWheelSkidmarks : MonoBehaviour
{
    public bool oilMarks;
}
