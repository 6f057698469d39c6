/*
 * Quits the application when Escape is pressed or when ExitSession is called.
 */
using UnityEngine;

public class QuitSessionOnEscape : MonoBehaviour {

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            ExitSession();
        }
    }

    public void ExitSession() {
        Debug.Log("exit session");
        Application.Quit();
    }
}
