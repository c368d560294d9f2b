/*
 * After StartCam, or SwapCam, keeps the camera at offset from the object named Police, or Thief,
 * once the cars have moved each frame.
 */
using UnityEngine;

[System.Serializable]
public class CarCamera : MonoBehaviour {
    public Vector3 offset = new Vector3(0, 5, -10);
    private Transform target;

    public virtual void StartCam() {
        target = GameObject.Find("Police").transform;
    }

    public virtual void SwapCam() {
        target = GameObject.Find("Thief").transform;
    }

    public virtual void LateUpdate() {
        if (target != null) transform.position = target.position + offset;
    }
}
