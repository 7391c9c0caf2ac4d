/*
 * Makes the player's car skid when its chassis enters this trigger: the car gets a yaw torque and
 * every wheel's sideways stiffness drops to targetSlip for two seconds, then the saved values are
 * written back. slipsRunning counts overlapping skids so that only the first one captures the
 * defaults.
 */
using UnityEngine;
using System.Collections;

public class Oil : MonoBehaviour 
{
    public WheelCollider[] wheelColliders;
    private float[] defaultSlips;
    private  WheelFrictionCurve[] frictionCurves;
    private int slipsRunning;
	
	private RCCSkidmarks skidmarks;
	
	/// <summary>
	/// Sideways stiffness applied during a skid; 0.25 replaces whatever each wheel had.
	/// </summary>
	public float targetSlip = 0.25f;
	
	void Start () {
	}
	
	void OnTriggerEnter(Collider col){
	    // Only colliders tagged Chasis start a skid; the car itself is then found by the Player
	    // tag, not taken from col.
	    if(col.gameObject.tag != "Chasis"){
	        return;
	    }
	    
		StartCoroutine(Slip());	
	}
	
	IEnumerator Slip(){
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		
	    wheelColliders = player.GetComponentsInChildren<WheelCollider>();
	    // A skid that starts while another runs keeps the stiffness saved before the first one.
	    if (slipsRunning++ == 0) defaultSlips = new float[wheelColliders.Length];
	    frictionCurves = new WheelFrictionCurve[wheelColliders.Length];
	    
	    // Adds an angular acceleration of 500 about the car's local up axis once, regardless of
	    // its mass.
	    player.GetComponent<Rigidbody>().AddRelativeTorque(Vector3.up * 500.0f, ForceMode.Acceleration);
	    
	    for (int i = 0; i < wheelColliders.Length; i++) {
	        // Only the first of overlapping skids records stiffness, so later ones don't save the
	        // lowered value as a default.
	        if (slipsRunning == 1) defaultSlips[i] = wheelColliders[i].sidewaysFriction.stiffness;
	        frictionCurves[i] = wheelColliders[i].sidewaysFriction;
            frictionCurves[i].stiffness = targetSlip;
            wheelColliders[i].sidewaysFriction = frictionCurves[i];
	    }
	    
	    yield return new WaitForSeconds(2f);
	    slipsRunning--;
	    
	    for (int i = 0; i < wheelColliders.Length; i++) {
	        frictionCurves[i].stiffness = defaultSlips[i];
	        wheelColliders[i].sidewaysFriction = frictionCurves[i];
			
			// Each wheel must carry RCCWheelSkidmarks; its oil-mark flag is cleared when the skid
			// ends.
			wheelColliders[i].GetComponent<RCCWheelSkidmarks>().oilMarks = false;
	    }
	}
}
