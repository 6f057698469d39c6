/*
 * Keeps the settings screen's VR toggles in step with PlayerPrefs and stores a viewing position
 * angle. Each toggle change writes 1 or 0 under its key and reloads all toggles from storage.
 * Position presets and fine steps write the angle, then tell every PositionHandler to reread its
 * settings through iSettingsDependency. Keys are public static strings that other classes can
 * read.
 */
using UnityEngine;

public class SettingsUiManager : MonoBehaviour {
    /// <summary>
    /// Values used when a key has never been stored.
    /// </summary>
    [SerializeField] private bool GazeButtonsDefault = false;
    [SerializeField] private bool BrainSyncVfxDefault = true;
    [SerializeField] private bool BrainSyncSfxDefault = true;
    [SerializeField] private bool StartWithWarningDefault = true;
    [SerializeField] private bool LockSpiralToHeadDefault = false;

    [SerializeField] private VrUGuiToggle GazeButtonsToggle;
    [SerializeField] private VrUGuiToggle BrainSyncVfxToggle;
    [SerializeField] private VrUGuiToggle BrainSyncSfxToggle;
    [SerializeField] private VrUGuiToggle StartWithWarningToggle;
    [SerializeField] private VrUGuiToggle LockSpiralToHeadToggle;

    /// <summary>
    /// Angles for the position presets. Fine steps move by PositionAngleFinetune and are clamped to
    /// [PositionAngleMin, PositionAngleMax].
    /// </summary>
    [SerializeField] private int PositionAngleUpright;
    [SerializeField] private int PositionAngleLaidback = -25;
    [SerializeField]  private int PositionAngleBed = -75;
    [SerializeField] private int PositionAngleFinetune = 5;
    [SerializeField] private int PositionAngleMin = -85;
    [SerializeField] private int PositionAngleMax = 10;

    public static string gazeButtonsPrefString = "GazeButtons";
    public static string brainSyncVfxPrefString = "BrainSyncVfx";
    public static string brainSyncSfxPrefString = "BrainSyncSfx";
    public static string startWithWarningPrefString = "StartWithWarning";
    public static string lockSpiralToHeadPrefString = "LockSpiralToHead";
    public static string PositionAnglePrefString = "PositionAngle";

    public void Start() {

        ReloadToggleStates();
    }

    /// <summary>
    /// Reapplies the stored values to every toggle, then hides the lock-spiral toggle's parent
    /// object on the Daydream platform.
    /// </summary>
    private void ReloadToggleStates() {

        LoadValueForToggle(GazeButtonsToggle, gazeButtonsPrefString, GazeButtonsDefault);
        LoadValueForToggle(BrainSyncVfxToggle, brainSyncVfxPrefString, BrainSyncVfxDefault);
        LoadValueForToggle(BrainSyncSfxToggle, brainSyncSfxPrefString, BrainSyncSfxDefault);
        LoadValueForToggle(StartWithWarningToggle, startWithWarningPrefString, StartWithWarningDefault);
        LoadValueForToggle(LockSpiralToHeadToggle, lockSpiralToHeadPrefString, LockSpiralToHeadDefault);


        MmmVrManager mmmVrManager = FindObjectOfType<MmmVrManager>();
        if (mmmVrManager) {
            if (mmmVrManager.CurrentVrPlatform == MmmVrManager.VrPlatform.DAYDREAM) {
                LockSpiralToHeadToggle.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Writes all five toggles at once without notifying anyone.
    /// </summary>
    public void SaveAllPrefs() {
        PlayerPrefs.SetInt(gazeButtonsPrefString, GazeButtonsToggle.IsOn ? 1 : 0);
        PlayerPrefs.SetInt(brainSyncVfxPrefString, BrainSyncVfxToggle.IsOn ? 1 : 0);
        PlayerPrefs.SetInt(brainSyncSfxPrefString, BrainSyncSfxToggle.IsOn ? 1 : 0);
        PlayerPrefs.SetInt(startWithWarningPrefString, StartWithWarningToggle.IsOn ? 1 : 0);
        PlayerPrefs.SetInt(lockSpiralToHeadPrefString, LockSpiralToHeadToggle.IsOn ? 1 : 0);
    }

    /// <summary>
    /// Only the gaze toggle notifies listeners, here every Staredown component.
    /// </summary>
    public void UpdateGazeToggle() {
        PlayerPrefs.SetInt(gazeButtonsPrefString, GazeButtonsToggle.IsOn ? 1 : 0);
        SendSettingsEventToClass<Staredown>();
        ReloadToggleStates();
    }
    public void UpdateBrainSyncVfxToggle() {
        PlayerPrefs.SetInt(brainSyncVfxPrefString, BrainSyncVfxToggle.IsOn ? 1 : 0);
        ReloadToggleStates();
    }
    public void UpdateBrainSyncSfxToggle() {
        PlayerPrefs.SetInt(brainSyncSfxPrefString, BrainSyncSfxToggle.IsOn ? 1 : 0);
        ReloadToggleStates();
    }
    public void UpdateStartWithWarningToggle() {
        PlayerPrefs.SetInt(startWithWarningPrefString, StartWithWarningToggle.IsOn ? 1 : 0);
        ReloadToggleStates();
    }
    public void UpdateLockSpiralToggle() {
        PlayerPrefs.SetInt(lockSpiralToHeadPrefString, LockSpiralToHeadToggle.IsOn ? 1 : 0);
        ReloadToggleStates();
    }

    public void SetPositionUpright() {
        PlayerPrefs.SetInt(PositionAnglePrefString, PositionAngleUpright);
        SendSettingsEventToClass<PositionHandler>();
    }

    public void SetPositionLaidback() {
        PlayerPrefs.SetInt(PositionAnglePrefString, PositionAngleLaidback);
        SendSettingsEventToClass<PositionHandler>();
    }

    public void SetPositionBed() {
        PlayerPrefs.SetInt(PositionAnglePrefString, PositionAngleBed);
        SendSettingsEventToClass<PositionHandler>();
    }

    /// <summary>
    /// Lowers the stored angle by one step, reading 0 when none is stored. With the field defaults,
    /// -25 becomes -30, and -85 stays -85 after clamping.
    /// </summary>
    public void AdjustPositionUp() {
        int currentAngle = PlayerPrefs.GetInt(PositionAnglePrefString, 0);
        currentAngle -= PositionAngleFinetune;

        currentAngle = Mathf.Max(PositionAngleMin, Mathf.Min(PositionAngleMax, currentAngle));
        PlayerPrefs.SetInt(PositionAnglePrefString, currentAngle);

        SendSettingsEventToClass<PositionHandler>();
    }

    /// <summary>
    /// Raises the stored angle by one step; with the field defaults, 10 would become 15 and is
    /// clamped back to 10.
    /// </summary>
    public void AdjustPositionDown() {
        int currentAngle = PlayerPrefs.GetInt(PositionAnglePrefString, 0);
        currentAngle += PositionAngleFinetune;

        currentAngle = Mathf.Max(PositionAngleMin, Mathf.Min(PositionAngleMax, currentAngle));
        PlayerPrefs.SetInt(PositionAnglePrefString, currentAngle);
        SendSettingsEventToClass<PositionHandler>();
    }

    /// <summary>
    /// Finds every active object of type T and calls ReloadPlayerSettings on it. T must implement
    /// iSettingsDependency, or the cast throws.
    /// </summary>
    private void SendSettingsEventToClass<T>() where T : UnityEngine.Object
    {

        var objects = FindObjectsOfType<T>();
        foreach (var obj in objects)
        {
            ((iSettingsDependency)obj).ReloadPlayerSettings();

        }

    }

    /// <summary>
    /// Any stored value above 0 turns the toggle on; a missing key uses the given default.
    /// </summary>
    private void LoadValueForToggle(VrUGuiToggle toggle, string prefString, bool defaultBool) {
        int boolToInt = defaultBool ? 1 : 0;
        int prefInt = PlayerPrefs.GetInt(prefString, boolToInt);
        toggle.IsOn = prefInt>0;
    }
}
