// a component that applies a PlayerPrefs setting (SettingsUiManager tells it when the setting changed)
public interface iSettingsDependency {
    void ReloadPlayerSettings();
}
