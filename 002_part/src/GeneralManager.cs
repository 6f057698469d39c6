using UnityEngine;

public class GeneralManager : MonoBehaviour {
    // looping chosen by the user, over the session's own IsLooping
    public bool overrideIsSet = false;
    public bool overrideShouldLoop = false;

    // the session to play: a session file, or a MindMassage prefab
    public string SessionFile;
    public GameObject MindMassagePrefab;

    void Start() {
        SessionManager sessionManager = FindObjectOfType<SessionManager>();
        if (sessionManager == null) {
            return;
        }

        if (MindMassagePrefab != null) {
            sessionManager.initFromMindMassagePrefab(MindMassagePrefab);
        } else if (!string.IsNullOrEmpty(SessionFile)) {
            sessionManager.initFromSessionFile(SessionFile);
        }
    }

    public static bool isDemoMode() {
        return !StoreStandIn.Store.IsFullVersionOwned();
    }
}
