using System;

[Serializable]
public class Session {
    public string Name;
    public string Description;

    public string HypnoticEffect;
    public int formatVersion;
    public AudioFile audiofile;
    public TextSubliminals textSubliminals;

    public bool IsLooping;

    public MindSyncSettings mindSyncSettings;

    public SubliminalSettings TextSubliminalsSettings;
    public SubliminalSettings ImageSubliminalsSettings;

    public string textScript;

    public bool ContainsIconPng;
    public byte[] IconData;

    [Serializable]
    public class AudioFile {
        // file name, relative to the session's folder
        public string Path;
    }

    [Serializable]
    public class TextSubliminals {
        // one subliminal a line
        public string Subliminals;
    }

    [Serializable]
    public class MindSyncSettings {
        public bool UseBinauralBeats;
        public bool UseIsochronicTones;
        public bool UseSlowStrobe;

        // beat frequency (Hz) at the start and at the end of the session
        public float StartFrequency = 14;
        public float EndFrequency = 6;

        // length of a session without audio and script (seconds)
        public float CustomLength;
    }

    [Serializable]
    public class SubliminalSettings {
        // seconds each subliminal is shown, and the pause after it
        public float DisplayTime = 0.1f;
        public float PauseTime = 2;
    }
}
