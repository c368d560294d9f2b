/*
 * After MapStart, follows the named car's x and z each frame while keeping its own height.
 */
using UnityEngine;

[System.Serializable]
public class MapPoint : MonoBehaviour {
    public string carName;
    private Transform car;

    public virtual void MapStart() {
        car = GameObject.Find(carName).transform;
    }

    public virtual void Update() {
        if (car != null) transform.position = new Vector3(car.position.x, transform.position.y, car.position.z);
    }
}
