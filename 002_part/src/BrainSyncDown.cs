/*
 * Generates brain sync sessions: a stereo tone built sample by sample into a looping streaming
 * clip, plus a strobe that fades an image in and out. Begin picks the settings, resets all phases
 * and counters, and starts the clip. From then on the audio thread calls OnAudioRead, while Update
 * drives the strobe on the main thread. Both ask BeatFrequencyAt for the beat, which slides
 * linearly from StartFrequency to EndFrequency over the descent time and then holds. StartNow uses
 * the file settings once InitFromFileSettings has given them, and HardcodedSettings otherwise;
 * OnDisable silences both outputs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// brain sync: binaural beats and/or isochronic tones generated into a streaming clip, and a slow strobe;
// the beat frequency goes down from StartFrequency to EndFrequency over the session time
public class BrainSyncDown : MonoBehaviour {
    public AudioSource AudioSource;
    public Image StrobeImage;

    /// <summary>
    /// Tone for the left ear; the right ear gets CarrierFrequency plus the beat, so with 200 and a
    /// 10 Hz beat the ears hear 200 and 210 Hz.
    /// </summary>
    public float CarrierFrequency = 200;
    /// <summary>
    /// Peak level of the mix; it is shared among the enabled parts, so their sum stays within it.
    /// </summary>
    public float Amplitude = 0.5f;
    /// <summary>
    /// The strobe alpha swings between 0 and this value.
    /// </summary>
    public float StrobeMaxAlpha = 0.3f;

    // settings of a hard-coded session (set in the scene, or from a MindMassage)
    public Session.MindSyncSettings HardcodedSettings = new Session.MindSyncSettings();

    private const int SAMPLE_RATE = 44100;
    /// <summary>
    /// Descent time used when neither SetSessionTime nor the custom length gives a positive value.
    /// </summary>
    private const float DEFAULT_DESCENT_TIME = 600;

    private Session.MindSyncSettings fileSettings;
    private Session.MindSyncSettings settings;
    /// <summary>
    /// Not positive until SetSessionTime is called; until then BeatFrequencyAt falls back to the
    /// custom length.
    /// </summary>
    private float sessionTime = -1;
    private bool running;
    private bool strobeOn;

    private AudioClip toneClip;
    /// <summary>
    /// Frames made while running; divided by SAMPLE_RATE, this gives the session time that the
    /// audio beat is computed for.
    /// </summary>
    private long generatedFrames;
    /// <summary>
    /// Phases in cycles (0 to 1), carried between callbacks so the waves continue across buffer
    /// edges.
    /// </summary>
    private double leftPhase;
    private double rightPhase;
    private double pulsePhase;

    private float strobeTime;
    /// <summary>
    /// Separate from the audio phases, because the strobe runs on frame time, not on generated
    /// frames.
    /// </summary>
    private double strobePhase;

    public void InitFromFileSettings(Session.MindSyncSettings mindSyncSettings) {
        fileSettings = mindSyncSettings;
    }

    /// <summary>
    /// Copies the prefab's values into a new settings object that replaces HardcodedSettings;
    /// StartNow still prefers file settings when they are set.
    /// </summary>
    public void InitFromMindMassage(MindMassage mindMassage) {
        Session.MindSyncSettings mmSettings = new Session.MindSyncSettings();
        mmSettings.UseBinauralBeats = mindMassage.UseBinauralBeats;
        mmSettings.UseIsochronicTones = mindMassage.UseIsochronicTones;
        mmSettings.UseSlowStrobe = mindMassage.UseSlowStrobe;
        mmSettings.StartFrequency = mindMassage.StartFrequency;
        mmSettings.EndFrequency = mindMassage.EndFrequency;
        mmSettings.CustomLength = mindMassage.GetLength();
        HardcodedSettings = mmSettings;
    }

    /// <summary>
    /// Custom length of the settings StartNow would use, or 0 when there are none.
    /// </summary>
    public float GetCustomLength() {
        Session.MindSyncSettings current = fileSettings != null ? fileSettings : HardcodedSettings;
        return current != null ? current.CustomLength : 0;
    }

    // seconds the frequency takes to go down; -1: endless session
    public void SetSessionTime(float time) {
        sessionTime = time;
    }

    public void StartNow() {
        Begin(fileSettings != null ? fileSettings : HardcodedSettings);
    }

    public void HardcodedSessionStartNow() {
        Begin(HardcodedSettings);
    }

    /// <summary>
    /// Resetting the phases and the frame counter restarts the descent from StartFrequency.
    /// PlayerPrefs flags count as on when unset (default 1). The clip is created once: 10 s of
    /// stereo at 44100 Hz, streaming, filled by OnAudioRead. Stop comes first, so a previous run
    /// ends even when sound is now off.
    /// </summary>
    private void Begin(Session.MindSyncSettings mindSyncSettings) {
        settings = mindSyncSettings;
        generatedFrames = 0;
        leftPhase = rightPhase = pulsePhase = 0;
        strobeTime = 0;
        strobePhase = 0;
        running = true;

        bool sfx = PlayerPrefs.GetInt(SettingsUiManager.brainSyncSfxPrefString, 1) > 0;
        bool vfx = PlayerPrefs.GetInt(SettingsUiManager.brainSyncVfxPrefString, 1) > 0;
        strobeOn = vfx && settings.UseSlowStrobe;

        if (AudioSource != null) {
            AudioSource.Stop();
            if (sfx && (settings.UseBinauralBeats || settings.UseIsochronicTones)) {
                if (toneClip == null) {
                    toneClip = AudioClip.Create("BrainSync", SAMPLE_RATE * 10, 2, SAMPLE_RATE, true, OnAudioRead);
                }
                AudioSource.clip = toneClip;
                AudioSource.loop = true;
                AudioSource.Play();
            }
        }
    }

    /// <summary>
    /// Linear in time and clamped at the end. With 14 to 6 Hz over 600 s: at 300 s progress is 0.5,
    /// giving 14 + (6 - 14) * 0.5 = 10 Hz; from 600 s on it stays at 6 Hz.
    /// </summary>
    private float BeatFrequencyAt(double time) {
        float descentTime = sessionTime > 0 ? sessionTime : GetCustomLength();
        if (descentTime <= 0) {
            descentTime = DEFAULT_DESCENT_TIME;
        }
        double progress = Math.Min(1, time / descentTime);
        return (float)(settings.StartFrequency + (settings.EndFrequency - settings.StartFrequency) * progress);
    }

    // the audio thread asks for the next frames (stereo, interleaved)
    private void OnAudioRead(float[] data) {
        // The enable flags are read from one settings object for the whole buffer.
        Session.MindSyncSettings current = settings;
        // Steps one left/right frame at a time; while not running, the pair is written as silence
        // and the frame counter stays put.
        for (int i = 0; i + 1 < data.Length; i += 2) {
            float left = 0;
            float right = 0;
            if (running && current != null) {
                double beat = BeatFrequencyAt((double)generatedFrames / SAMPLE_RATE);
                // Each phase advances by frequency / sample rate per frame; % 1.0 keeps it within
                // one cycle.
                leftPhase = (leftPhase + CarrierFrequency / (double)SAMPLE_RATE) % 1.0;
                rightPhase = (rightPhase + (CarrierFrequency + beat) / SAMPLE_RATE) % 1.0;
                pulsePhase = (pulsePhase + beat / SAMPLE_RATE) % 1.0;
                int parts = 0;

                if (current.UseBinauralBeats) {
                    left += (float)Math.Sin(2 * Math.PI * leftPhase);
                    right += (float)Math.Sin(2 * Math.PI * rightPhase);
                    parts++;
                }
                if (current.UseIsochronicTones) {
                    // the tone pulses at the beat frequency (half-sine gate)
                    float gate = (float)Math.Max(0, Math.Sin(2 * Math.PI * pulsePhase));
                    // The isochronic tone uses the left carrier phase in both ears, so only its
                    // loudness pulses.
                    float tone = (float)Math.Sin(2 * Math.PI * leftPhase) * gate;
                    left += tone;
                    right += tone;
                    parts++;
                }
                // With both parts on, each sum is scaled by Amplitude / 2, e.g. 0.25 at the
                // default 0.5.
                if (parts > 0) {
                    left *= Amplitude / parts;
                    right *= Amplitude / parts;
                }
                generatedFrames++;
            }
            data[i] = left;
            data[i + 1] = right;
        }
    }

    /// <summary>
    /// Advances the strobe by frame time; when strobeOn is false, the phase still moves but alpha
    /// is forced to 0.
    /// </summary>
    void Update() {
        if (!running || StrobeImage == null) {
            return;
        }
        strobeTime += Time.deltaTime;
        strobePhase = (strobePhase + BeatFrequencyAt(strobeTime) * Time.deltaTime) % 1.0;

        Color color = StrobeImage.color;
        // 0.5 + 0.5 * sin maps the wave to 0..1, so at the default 0.3 the alpha swings between 0
        // and 0.3, once per beat cycle.
        color.a = strobeOn ? StrobeMaxAlpha * (0.5f + 0.5f * (float)Math.Sin(2 * Math.PI * strobePhase)) : 0;
        StrobeImage.color = color;
    }

    void OnDisable() {
        running = false;
        // Stops the source only if it still holds the tone clip, leaving any other clip on it
        // alone.
        if (AudioSource != null && AudioSource.clip == toneClip) {
            AudioSource.Stop();
        }
        if (StrobeImage != null) {
            Color color = StrobeImage.color;
            color.a = 0;
            StrobeImage.color = color;
        }
    }
}
