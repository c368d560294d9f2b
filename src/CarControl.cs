/*
 * Holds one flag, isDrivable, which the tests read on the police car.
 */
using UnityEngine;

[System.Serializable]
public class CarControl : MonoBehaviour {
    public bool isDrivable;
}
