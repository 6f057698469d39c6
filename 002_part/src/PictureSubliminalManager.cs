/*
 * Cycles through images loaded from files, showing each for Settings.DisplayTime and then hiding
 * the image for Settings.PauseTime. A countdown in Update drives the cycle.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

// shows the picture subliminals (image files) in turn: each for DisplayTime, then nothing for PauseTime
public class PictureSubliminalManager : MonoBehaviour {
    public RawImage SubliminalImage;
    public Session.SubliminalSettings Settings = new Session.SubliminalSettings();

    private List<Texture2D> pictures = new List<Texture2D>();
    private int current = -1;
    private float timer;
    private bool showing;

    /// <summary>
    /// Files that are not images are logged and skipped; LoadImage resizes the 2x2 texture.
    /// Resetting the timer to 0 makes the next Update show the first picture.
    /// </summary>
    public void LoadSubliminalPictures(string[] paths) {
        pictures.Clear();
        foreach (string path in paths) {
            Texture2D picture = new Texture2D(2, 2);
            if (!picture.LoadImage(File.ReadAllBytes(path))) {
                Debug.Log("not an image: " + path);
                continue;
            }
            picture.name = Path.GetFileName(path);
            pictures.Add(picture);
        }
        current = -1;
        timer = 0;
        showing = false;
    }

    public void SetSubliminalSettings(Session.SubliminalSettings settings) {
        Settings = settings;
    }

    /// <summary>
    /// With the defaults, each picture shows for 0.1 s, then 2 s blank, then the next, wrapping to
    /// the first after the last. New settings apply when the current countdown ends.
    /// </summary>
    void Update() {
        if (pictures.Count == 0 || SubliminalImage == null) {
            return;
        }
        timer -= Time.deltaTime;
        if (timer > 0) {
            return;
        }

        if (showing) {
            SubliminalImage.enabled = false;
            showing = false;
            timer = Settings.PauseTime;
        } else {
            current = (current + 1) % pictures.Count;
            SubliminalImage.texture = pictures[current];
            SubliminalImage.enabled = true;
            showing = true;
            timer = Settings.DisplayTime;
        }
    }

    void OnEnable() {
        if (SubliminalImage != null) {
            SubliminalImage.enabled = false;
        }
    }

    /// <summary>
    /// Clearing showing makes the next expiry show the following picture instead of hiding one.
    /// </summary>
    void OnDisable() {
        if (SubliminalImage != null) {
            SubliminalImage.enabled = false;
        }
        showing = false;
    }
}
