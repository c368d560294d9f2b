/*
 * Couples two wheels like an anti-roll bar. On each physics step it measures each wheel's
 * suspension travel, then pushes the more compressed side up and the other side down, by AntiRoll
 * times the difference.
 */
using UnityEngine;

[System.Serializable]
public class AntiRollBar : MonoBehaviour {
	
    public WheelCollider WheelL;
    public WheelCollider WheelR;
    public float AntiRoll = 5000.0f;
	
    public virtual void FixedUpdate() {
        WheelHit hit = default(WheelHit);
        // A wheel in the air counts as fully extended (1), and 0 means fully compressed. With
        // travels of 0.3 and 0.7, the force is -2000, which lifts the left wheel.
        float travelL = 1.0f;
        float travelR = 1.0f;
        bool groundedL = WheelL.GetGroundHit(out hit);
        if (groundedL) travelL = (-WheelL.transform.InverseTransformPoint(hit.point).y - WheelL.radius) / WheelL.suspensionDistance;
        bool groundedR = WheelR.GetGroundHit(out hit);
        if (groundedR) travelR = (-WheelR.transform.InverseTransformPoint(hit.point).y - WheelR.radius) / WheelR.suspensionDistance;
        float antiRollForce = (travelL - travelR) * AntiRoll;
        if (groundedL) rigidbody.AddForceAtPosition(WheelL.transform.up * -antiRollForce, WheelL.transform.position);
        if (groundedR) rigidbody.AddForceAtPosition(WheelR.transform.up * antiRollForce, WheelR.transform.position);
    }
	
	public virtual void Main() { }
}
