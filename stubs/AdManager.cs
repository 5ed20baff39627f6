// Stand-in for the ad service behind AdManager.Instance: shows no ad, only logs where one would show.
using UnityEngine;

public class AdManager {
  public static readonly AdManager Instance = new AdManager();

  public void ShowInterstitial() {
    Debug.Log("AD: an interstitial ad would show here");
  }
}
