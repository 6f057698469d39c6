/*
 * Pointer enter and exit start and stop a timer that Update advances by frame time. The gaze
 * setting is reread on enable and through ReloadPlayerSettings.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// gaze buttons: staring at this object for StareTime seconds clicks it (a submit event),
// when the GazeButtons setting is on
public class Staredown : MonoBehaviour, iSettingsDependency, IPointerEnterHandler, IPointerExitHandler {
    public float StareTime = 2;

    private bool gazeButtonsOn;
    private bool staring;
    private float stareTimer;

    void OnEnable() {
        ReloadPlayerSettings();
    }

    public void ReloadPlayerSettings() {
        gazeButtonsOn = PlayerPrefs.GetInt(SettingsUiManager.gazeButtonsPrefString, 0) > 0;
        stareTimer = 0;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        staring = true;
        stareTimer = 0;
    }

    public void OnPointerExit(PointerEventData eventData) {
        staring = false;
        stareTimer = 0;
    }

    void Update() {
        if (!gazeButtonsOn || !staring) {
            return;
        }
        stareTimer += Time.deltaTime;
        // Fires once per stare: the flag is cleared, so the pointer must leave and enter again to
        // fire again. A VrUGuiToggle on the object, for example, flips on this submit.
        if (stareTimer >= StareTime) {
            staring = false;
            stareTimer = 0;
            ExecuteEvents.Execute(gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }
}
