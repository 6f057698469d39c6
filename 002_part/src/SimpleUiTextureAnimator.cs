/*
 * Scrolls a UI Image's texture offset like SimpleTextureRotator: per second by rotation times
 * speedMultiplier, scaled by tiling, with each component wrapped by 1 once past ±1.
 */
using UnityEngine;

public class SimpleUiTextureAnimator : MonoBehaviour {
	public float speedMultiplier = 1;
	public Vector2 rotation;
	private Vector2 temp;
	public Vector2 tiling;

	// Use this for initialization
	void Start () {
		// The Image gets its own copy of the material, so the offset change does not reach other
		// Images sharing the original.
		GetComponent<UnityEngine.UI.Image> ().material = new Material (GetComponent<UnityEngine.UI.Image> ().material);
		tiling = this.GetComponent<UnityEngine.UI.Image> ().material.mainTextureScale;
	}
	
	// Update is called once per frame
	void Update () {
		temp = GetComponent<UnityEngine.UI.Image> ().material.mainTextureOffset;
		Vector2 unscaledspeed = ((((rotation * Time.deltaTime)*speedMultiplier)));
		Vector2 scaledspeed = unscaledspeed;
		scaledspeed.Scale (tiling);
		temp = temp + scaledspeed;

		if (temp.x > 1) {
			temp.x = temp.x - 1;
		}
		if (temp.x < -1) {
			temp.x = temp.x + 1;
		}
		if (temp.y > 1) {
			temp.y = temp.y - 1;
		}
		if (temp.y < -1) {
			temp.y = temp.y + 1;
		}
		GetComponent<UnityEngine.UI.Image> ().material.mainTextureOffset = temp;
	}

    /// <summary>
    /// Jumps to a random offset in [0,1].
    /// </summary>
    public void FindNewStartPosition () {
        GetComponent<UnityEngine.UI.Image>().material.mainTextureOffset = new Vector2(UnityEngine.Random.value, UnityEngine.Random.value);
    }
}
