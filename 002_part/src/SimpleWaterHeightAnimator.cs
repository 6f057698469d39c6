/*
 * Bobs the object's local height around its starting Y by half of HeightVariance each way; DOTween
 * animates currentHeight, and Update copies it into the position.
 */
using UnityEngine;
using DG.Tweening;

public class SimpleWaterHeightAnimator : MonoBehaviour {
    [SerializeField] private float WaveTime = 1;
    private float StartY;

    [SerializeField] private float HeightVariance;

    private float currentHeight;

    // Use this for initialization
    void Start () {

        StartY = transform.localPosition.y;
        currentHeight = StartY;

        DOTween.Init();
        // Sets the ease for every later tween that names none, not just these.
        DOTween.defaultEaseType = Ease.InOutSine;
        float targetY = StartY - (HeightVariance / 2f);

        // The first tween takes half a WaveTime to reach the lower bound; each completion then
        // tweens to the opposite bound over a full WaveTime. For example, StartY 0 and a variance
        // of 2 swing between -1 and 1.
        DOTween.To(() => currentHeight, x => currentHeight = x, targetY, WaveTime / 2).OnComplete(OnOscillationPeak).SetLink(gameObject);
    }

    void OnOscillationPeak() {
        float targetY;
        if (currentHeight > StartY) {
            targetY = StartY - (HeightVariance / 2f);
        }else {
            targetY = StartY + (HeightVariance / 2f);

        }
        DOTween.To(() => currentHeight, x => currentHeight = x, targetY, WaveTime).OnComplete(OnOscillationPeak).SetLink(gameObject);
    }

    void Update () {
        Vector3 localPosition = transform.localPosition;
        localPosition = new Vector3(localPosition.x, currentHeight, localPosition.z);
        transform.localPosition = localPosition;
	}
}
