/*
 * Reveals the children of Layers in order, one per second, starting one second after DisplayStars,
 * until starCount are active. A count of zero or less reveals none.
 */
using UnityEngine;

[System.Serializable]
public class StarDisplayer : MonoBehaviour {
    public Transform Layers;
    private int m_starCount;
    private int displayedStarCount;

    public virtual void DisplayStars(int starCount) {
        m_starCount = starCount;
        if (m_starCount > 0) InvokeRepeating("DisplayOnemoreStar", 1, 1);
    }

    public virtual void DisplayOnemoreStar() {
        Layers.GetChild(displayedStarCount).gameObject.SetActive(true);
        displayedStarCount++;
        if (displayedStarCount >= m_starCount) CancelInvoke("DisplayOnemoreStar");
    }
	
	public virtual void Main() { }
}
