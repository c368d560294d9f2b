/*
 * Moves the car along +z at Speed units per scaled second from LaunchDrive until KillMe.
 */
using UnityEngine;

[System.Serializable]
public class AICar_Script : MonoBehaviour {
    public float Speed = 10;
    private bool driving;

    public virtual void LaunchDrive() {
        driving = true;
    }

    public virtual void Update() {
        if (driving) transform.position += new Vector3(0, 0, Speed * Time.deltaTime);
    }

    public virtual void KillMe() {
        driving = false;
    }
}
