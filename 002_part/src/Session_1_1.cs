using UnityEngine;
using Newtonsoft.Json;
using System;
using UnityEngine.Networking;
using System.Runtime.Serialization;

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
