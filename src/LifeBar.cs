/*
 * Scales the bar's width to energy / 100, floored at zero: 62 gives 0.62.
 */
using UnityEngine;

[System.Serializable]
public class LifeBar : MonoBehaviour {

    public virtual void UpdateBar(int energy) {
        Vector3 scale = transform.localScale;
        scale.x = System.Math.Max(0, energy / 100f);
        transform.localScale = scale;
    }
}
