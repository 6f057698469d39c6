/*
 * Plays a timed text script. InitWithTextScript validates the script through
 * SessionUtils.MeasureTextScript, parses each line into offset, length and text, and takes the
 * measured value as the total length. RestartScript starts a clock that Update advances by frame
 * time, showing whichever line covers the current time until the clock reaches that length.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

// shows a text script: lines "offset|length|text" (seconds), the format SessionUtils.MeasureTextScript reads
public class HypnoScriptPresenter : MonoBehaviour {
    public Text ScriptText;

    // the script of a hard-coded session
    public string HardCodedTextScript;

    private class ScriptLine {
        public float Offset;
        public float Length;
        public string Text;
    }

    private List<ScriptLine> lines = new List<ScriptLine>();
    private float length;
    private float scriptTime;
    private bool running;

    /// <summary>
    /// State is cleared before validation, so a rejected script leaves the presenter empty and
    /// stopped, and the method returns false.
    /// </summary>
    public bool InitWithTextScript(string textScript) {
        running = false;
        lines.Clear();
        length = 0;

        float measured = SessionUtils.MeasureTextScript(textScript);
        if (measured < 0) {
            Debug.LogError("invalid text script");
            return false;
        }

        // Lines are split on CRLF, CR or LF, and empty ones are skipped. Only the part between the
        // second and third '|' becomes the text, with leading spaces removed.
        foreach (string line in Regex.Split(textScript, "\r\n|\r|\n")) {
            if (string.IsNullOrEmpty(line)) {
                continue;
            }
            string[] splitLine = line.Split('|');
            ScriptLine scriptLine = new ScriptLine();
            // Invariant culture, so '2.5' parses the same in every locale.
            scriptLine.Offset = float.Parse(splitLine[0].Trim(), System.Globalization.NumberFormatInfo.InvariantInfo);
            scriptLine.Length = float.Parse(splitLine[1].Trim(), System.Globalization.NumberFormatInfo.InvariantInfo);
            scriptLine.Text = splitLine[2].TrimStart();
            lines.Add(scriptLine);
        }
        length = measured;
        return true;
    }

    public void LoadHardCodedSession() {
        InitWithTextScript(HardCodedTextScript);
    }

    public float getLength() {
        return length;
    }

    public void RestartScript() {
        scriptTime = 0;
        running = true;
        ShowLineAt(scriptTime);
    }

    void Update() {
        if (!running) {
            return;
        }
        scriptTime += Time.deltaTime;
        ShowLineAt(scriptTime);
        // The line at the final time is still shown before the clock stops.
        if (scriptTime >= length) {
            running = false;
        }
    }

    private void ShowLineAt(float time) {
        string current = "";
        // Ranges are half-open: '5|3|x' shows for 5 <= t < 8. Where lines overlap, the later one
        // wins; where none matches, the text is emptied.
        foreach (ScriptLine line in lines) {
            if (time >= line.Offset && time < line.Offset + line.Length) {
                current = line.Text;
            }
        }
        if (ScriptText != null && ScriptText.text != current) {
            ScriptText.text = current;
        }
    }
}
