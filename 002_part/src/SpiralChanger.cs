/*
 * Activates the spiral whose object name matches and deactivates all others; an unknown name is
 * logged and changes nothing.
 */
using UnityEngine;

public class SpiralChanger : MonoBehaviour {
    public GameObject[] Spirals;

    public void SetSpiral(string spiralName) {
        GameObject chosen = null;
        // If names repeat, the last match is chosen.
        foreach (GameObject spiral in Spirals) {
            if (spiral != null && spiral.name == spiralName) {
                chosen = spiral;
            }
        }

        if (chosen == null) {
            Debug.Log("spiral not found: " + spiralName);
            return;
        }

        foreach (GameObject spiral in Spirals) {
            if (spiral != null) {
                spiral.SetActive(spiral == chosen);
            }
        }
    }
}
