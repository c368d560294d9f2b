// Stand-ins for the device and social plug-ins that the game calls (the screenshot maker and the +1 button):
// there is no device or social service here, so they log the request.
using UnityEngine;

public class ScreenShotMaker : MonoBehaviour {
    public void OnSaveScreenshotPress() { Debug.Log("ScreenShotMaker: screenshot requested"); }
}

public class PlusOne : MonoBehaviour {
    public void LaunchOnDemand() { Debug.Log("PlusOne: +1 requested"); }
}
