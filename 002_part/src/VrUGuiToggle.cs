using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// a toggle for the VR UI: a submit event flips it and invokes onValueChanged;
// setting IsOn from code only shows the state
public class VrUGuiToggle : MonoBehaviour, ISubmitHandler {
    public GameObject Checkmark;
    public UnityEvent onValueChanged = new UnityEvent();

    private bool isOn;

    public bool IsOn {
        get { return isOn; }
        set {
            isOn = value;
            if (Checkmark != null) {
                Checkmark.SetActive(isOn);
            }
        }
    }

    public void OnSubmit(BaseEventData eventData) {
        Click();
    }

    private void Click() {
        IsOn = !IsOn;
        onValueChanged.Invoke();
    }
}
