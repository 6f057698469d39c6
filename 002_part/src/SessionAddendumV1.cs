using System;

// written after the Session in a session file with formatVersion 1
[Serializable]
public class SessionAddendumV1 {
    public float textscriptLength;
    public float Audiolength;
}
