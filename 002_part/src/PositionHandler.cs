using UnityEngine;

// tilts the session view for the user's position (upright, laid back, in bed): the PositionAngle setting
public class PositionHandler : MonoBehaviour, iSettingsDependency {

    void Start() {
        ReloadPlayerSettings();
    }

    public void ReloadPlayerSettings() {
        int angle = PlayerPrefs.GetInt(SettingsUiManager.PositionAnglePrefString, 0);
        transform.localRotation = Quaternion.Euler(angle, 0, 0);
    }
}
