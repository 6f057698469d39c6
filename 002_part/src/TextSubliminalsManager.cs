/*
 * Cycles through the subliminal lines with a countdown in Update, alternating between one line
 * shown for DisplayTime and an empty text for PauseTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// shows the text subliminals in turn: each for DisplayTime, then nothing for PauseTime
public class TextSubliminalsManager : MonoBehaviour {
    public Text SubliminalText;
    public Session.SubliminalSettings Settings = new Session.SubliminalSettings();

    private List<string> sublims = new List<string>();
    private int current = -1;
    private float timer;
    private bool showing;

    /// <summary>
    /// Splits on CRLF, CR or LF, trims each line and drops blank ones, so "a\r\n\r\n b " gives "a"
    /// and "b". With the timer at 0, the next Update shows the first line.
    /// </summary>
    public void SetupWithNewSublims(string subliminals) {
        sublims.Clear();
        foreach (string line in subliminals.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)) {
            if (!string.IsNullOrEmpty(line.Trim())) {
                sublims.Add(line.Trim());
            }
        }
        current = -1;
        timer = 0;
        showing = false;
    }

    public void SetSubliminalSettings(Session.SubliminalSettings settings) {
        Settings = settings;
    }

    void Update() {
        if (sublims.Count == 0 || SubliminalText == null) {
            return;
        }
        timer -= Time.deltaTime;
        if (timer > 0) {
            return;
        }

        if (showing) {
            SubliminalText.text = "";
            showing = false;
            timer = Settings.PauseTime;
        } else {
            // Wraps to the first line after the last.
            current = (current + 1) % sublims.Count;
            SubliminalText.text = sublims[current];
            showing = true;
            timer = Settings.DisplayTime;
        }
    }

    /// <summary>
    /// Clearing showing makes the next expiry show the following line instead of blanking one.
    /// </summary>
    void OnDisable() {
        if (SubliminalText != null) {
            SubliminalText.text = "";
        }
        showing = false;
    }
}
