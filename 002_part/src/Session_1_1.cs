/*
 * Flat in-memory form of a session file. Session_1_1 combines the core Session with the two length
 * fields of SessionAddendumV1, and splits them again for saving in the order they are stored.
 * Session_1_1_Alpha1 is an earlier flat layout that getFixedSession converts. typeconvertor maps
 * the serialized type name "Session" onto that earlier layout.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;
using UnityEngine.Networking;
using System.Runtime.Serialization;

[Serializable]
public class Session_1_1 {
    public string Name;
    public string Description;

    public string HypnoticEffect;
    /// <summary>
    /// Decides on load whether a SessionAddendumV1 follows the core object; 1 means it does.
    /// </summary>
    public int formatVersion;
    public Session.AudioFile audiofile;
    public Session.TextSubliminals textSubliminals;

    public bool IsLooping;

    public Session.MindSyncSettings mindSyncSettings;

    public Session.SubliminalSettings TextSubliminalsSettings;
    public Session.SubliminalSettings ImageSubliminalsSettings;

    public string textScript;

    public bool ContainsIconPng;
    public byte[] IconData;

    /// <summary>
    /// Stored lengths in seconds; 0 or less means not yet measured.
    /// </summary>
    public float textscriptLength;
    public float Audiolength;

    /// <summary>
    /// Copies every core field. Reference-typed members such as the settings objects and IconData
    /// are shared with the Session, not cloned. A null addendum leaves both lengths at 0, which
    /// StartSession treats as unknown and fills in.
    /// </summary>
    public Session_1_1(Session session, SessionAddendumV1 addendum) {
        Name = session.Name;
        Description = session.Description;
        HypnoticEffect = session.HypnoticEffect;
        formatVersion = session.formatVersion;
        audiofile = session.audiofile;
        textSubliminals = session.textSubliminals;
        IsLooping = session.IsLooping;
        mindSyncSettings = session.mindSyncSettings;
        TextSubliminalsSettings = session.TextSubliminalsSettings;
        ImageSubliminalsSettings = session.ImageSubliminalsSettings;
        textScript = session.textScript;
        ContainsIconPng = session.ContainsIconPng;
        IconData = session.IconData;

        if (addendum != null) {
            textscriptLength = addendum.textscriptLength;
            Audiolength = addendum.Audiolength;
        }
    }

    /// <summary>
    /// Rebuilds the core Session for writing; together with getAddedndumV1 it yields the two
    /// objects stored in a session file.
    /// </summary>
    public Session getSessionCore() {
        Session session = new Session();
        session.Name = Name;
        session.Description = Description;
        session.HypnoticEffect = HypnoticEffect;
        session.formatVersion = formatVersion;
        session.audiofile = audiofile;
        session.textSubliminals = textSubliminals;
        session.IsLooping = IsLooping;
        session.mindSyncSettings = mindSyncSettings;
        session.TextSubliminalsSettings = TextSubliminalsSettings;
        session.ImageSubliminalsSettings = ImageSubliminalsSettings;
        session.textScript = textScript;
        session.ContainsIconPng = ContainsIconPng;
        session.IconData = IconData;
        return session;
    }

    public SessionAddendumV1 getAddedndumV1() {
        SessionAddendumV1 addendum = new SessionAddendumV1();
        addendum.textscriptLength = textscriptLength;
        addendum.Audiolength = Audiolength;
        return addendum;
    }
}

[Serializable]
public class Session_1_1_Alpha1 {
    public string Name;
    public string Description;

    public string HypnoticEffect;
    public int formatVersion;
    public Session.AudioFile audiofile;
    public Session.TextSubliminals textSubliminals;

    public bool IsLooping;

    public Session.MindSyncSettings mindSyncSettings;

    public Session.SubliminalSettings TextSubliminalsSettings;
    public Session.SubliminalSettings ImageSubliminalsSettings;


    public string textScript;

    public float textscriptLength;
    public float audiolength;

    public bool ContainsIconPng;
    public byte[] IconData;

    /// <summary>
    /// Converts to the current form: formatVersion is forced to 1 and the lengths move into an
    /// addendum, with audiolength feeding Audiolength, so a later save writes both objects.
    /// </summary>
    public Session_1_1 getFixedSession() {
        Session session = new Session();
        session.Name = this.Name;
        session.Description = Description;
        session.HypnoticEffect = HypnoticEffect;
        session.formatVersion = 1;
        session.audiofile = audiofile;
        session.textSubliminals = textSubliminals;
        session.IsLooping = IsLooping;
        session.mindSyncSettings = mindSyncSettings;
        session.TextSubliminalsSettings = TextSubliminalsSettings;
        session.ImageSubliminalsSettings = ImageSubliminalsSettings;
        session.textScript = textScript;
        session.ContainsIconPng = ContainsIconPng;
        session.IconData = IconData;
        SessionAddendumV1 sessionAddendum = new SessionAddendumV1();
        sessionAddendum.textscriptLength = textscriptLength;
        sessionAddendum.Audiolength = audiolength;

        return new Session_1_1(session,sessionAddendum);
    }
}

#region .net TypeConverter for serializer

/// <summary>
/// Only the exact type name "Session" is redirected to Session_1_1_Alpha1; every other name logs
/// and yields null.
/// </summary>
class typeconvertor : SerializationBinder {
    public override Type BindToType(string assemblyName, string typeName) {
        Type typeToDeserialize = null;
        if (typeName.Equals("Session")) {
            typeToDeserialize = typeof(Session_1_1_Alpha1);
            return typeToDeserialize;
        }
        Debug.Log("typeName : ");
        return typeToDeserialize;
    }
}
#endregion
