/*
 * Keeps the object facing straight down while following its root's heading.
 */
using UnityEngine;

public class ProjectorRotation : MonoBehaviour {
	
	void Start () {
	
	}
	
	void Update () {
		transform.eulerAngles = new Vector3 (90, transform.root.eulerAngles.y, 0);
	}
}
