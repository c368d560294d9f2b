// GameManager keeps the chosen level and car and the player's progress. Its analytics (LogPage), ad (AdCache,
// SmartBanner, HideBanner, ShowAd) and store (RateGame) members front services that are not rebuilt here:
// each one only logs the request through Debug.Log.
using UnityEngine;
using System.Collections;

[System.Serializable]
public class GameManager : MonoBehaviour {
    public static int currentLevel = 1;
    public static int ChoosedCar = 1;
    public static string levelToLoad;

    // Keeps the best stars of each level.
    public static void SaveProgress(int level, int stars) {
        if (stars > PlayerPrefs.GetInt("Level" + level)) PlayerPrefs.SetInt("Level" + level, stars);
    }

    public static void LogPage(string page) { Debug.Log("LogPage " + page); }

    public static void AdCache() { Debug.Log("AdCache"); }

    public static void SmartBanner() { Debug.Log("SmartBanner"); }

    public static void HideBanner() { Debug.Log("HideBanner"); }

    public static IEnumerator ShowAd(string zone) {
        Debug.Log("ShowAd " + zone);
        yield break;
    }

    public static void RateGame() { Debug.Log("RateGame: the store's rating page is requested"); }
}
