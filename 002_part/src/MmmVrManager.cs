/*
 * Keeps the VR platform choice and the quality level that sessions use; resetQuality applies that
 * level, including its expensive changes.
 */
using UnityEngine;

public class MmmVrManager : MonoBehaviour {
    public enum VrPlatform { NONE, DAYDREAM }

    public VrPlatform CurrentVrPlatform = VrPlatform.NONE;

    // the quality level a session runs at
    public int SessionQualityLevel = 2;

    public void resetQuality() {
        Debug.Log("reset quality " + SessionQualityLevel);
        QualitySettings.SetQualityLevel(SessionQualityLevel, true);
    }
}
