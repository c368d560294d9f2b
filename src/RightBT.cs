/*
 * A touch button. Each frame, right resets to zero and the GUITexture dims. Every touch inside it
 * brightens the texture and adds deltaTime times sensitivity, so two touches double the value.
 */
using UnityEngine;

[System.Serializable]
public class RightBT : MonoBehaviour {
    public float right;
    public float sensitivity = 3;

    public virtual void Update() {
        right = 0;
        Color normal = guiTexture.color;
        normal.a = 0.2f;
        guiTexture.color = normal;
        foreach (Touch t in Input.touches) {
            if (guiTexture.HitTest(t.position)) {
                Color highlighted = guiTexture.color;
                highlighted.a = 0.75f;
                guiTexture.color = highlighted;
                right += Time.deltaTime * sensitivity;
            }
        }
    }
	
	public virtual void Main() { }
}
