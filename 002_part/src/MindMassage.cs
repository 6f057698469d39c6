/*
 * Holds a prefab session's brain sync values, which BrainSyncDown.InitFromMindMassage copies; by
 * default the beat falls from 14 to 6 Hz over 600 seconds.
 */
using UnityEngine;

// a prefab session: brain sync only
public class MindMassage : MonoBehaviour {
    public float Length = 600;

    public bool UseBinauralBeats = true;
    public bool UseIsochronicTones = false;
    public bool UseSlowStrobe = false;
    public float StartFrequency = 14;
    public float EndFrequency = 6;

    public float GetLength() {
        return Length;
    }
}
