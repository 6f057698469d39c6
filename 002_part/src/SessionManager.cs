/*
 * Drives one playback session. It gathers content from a hard-coded scene setup, an instantiated
 * prefab or a serialized session file, and configures the spiral, brain-sync, text and picture
 * subliminal and script components from it. The successful setup paths end in
 * SetTimerFromSessionLength, which derives a session length and arms a start countdown; audio from
 * a file arrives later through a coroutine, so initialization can come a frame or more after
 * setup. Update does nothing until initialized is set, then counts down SecondsToStart, starts the
 * session, and counts down the length before restarting or quitting. StartSession may also rewrite
 * an older session file with the lengths it measured.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using System;
using UnityEngine.Networking;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.CompilerServices;
using CielaSpike;

public class SessionManager : MonoBehaviour {
    /// <summary>
    /// Delay in seconds between initialization and the session start; SetTimerFromSessionLength
    /// loads it into timer.
    /// </summary>
    public float SecondsToStart = 5;
    /// <summary>
    /// Taken from the session file or from the GeneralManager override; when true the session
    /// restarts each time the length runs out, and brain-sync receives -1 instead of the length.
    /// </summary>
    public bool SessionIsLooping = false;
    public AudioSource AudioFile;
    public HypnoScriptPresenter HypnoScript;

    public TextSubliminalsManager TextSubliminalsManager;
    public BrainSyncDown MindSyncManager;
    public SpiralChanger SpiralChanger;
    public PictureSubliminalManager PictureSubliminalManager;

    /// <summary>
    /// Length of one pass in seconds. It is serialized so a hard-coded scene can preset it;
    /// SetTimerFromSessionLength replaces it with the clip and script lengths, and falls back when
    /// it is below 1.
    /// </summary>
    [SerializeField] private float sessionLength;
    /// <summary>
    /// Counts down first the start delay and then each session pass; Update acts when it crosses
    /// zero.
    /// </summary>
    private float timer;
    /// <summary>
    /// False during the start countdown and true once StartSession has run; it tells Update which
    /// countdown has just ended.
    /// </summary>
    private bool sessionRunning;
    /// <summary>
    /// Gate for Update; set by the init paths and by SetTimerFromSessionLength once a length is
    /// known.
    /// </summary>
    private bool initialized = false;

    /// <summary>
    /// Marks a session that does not come from a file (scene setup or prefab). StartSession then
    /// skips the file upgrade, the script length counts without a loaded script, and brain-sync
    /// uses its hard-coded start.
    /// </summary>
    [SerializeField]
    private bool OverrideForHardCodedSession;

    /// <summary>
    /// Result of InitWithTextScript; without it the script length is ignored unless the hard-coded
    /// flag is set.
    /// </summary>
    private bool hypnoScriptLoaded;
    /// <summary>
    /// Null until a session file loads successfully; only read when OverrideForHardCodedSession is
    /// false.
    /// </summary>
    private Session_1_1 session;
    private string sessionFile;
    /// <summary>
    /// Cap in seconds (30 minutes) applied to sessionLength in demo mode.
    /// </summary>
    private const float SESSION_MAX_LENGTH = 1800;

    void Start() {

        // Only the hard-coded setups initialize here; file and prefab sessions come in through the
        // public init methods instead.
        if ((AudioFile != null && AudioFile.clip != null) || HypnoScript != null) {
            if (HypnoScript != null) {
                if (OverrideForHardCodedSession) {
                    HypnoScript.LoadHardCodedSession();
                    SetTimerFromSessionLength();

                }
            }
        } else {
            // With neither an audio clip nor a script, a hard-coded session needs a preset
            // sessionLength above zero to start.
            if (OverrideForHardCodedSession && sessionLength>0) {
                timer = 1;
                SetTimerFromSessionLength();
                initialized = true;
            }
        }
        
    }

    /// <summary>
    /// Sets up a session driven by the prefab's MindMassage. Brain-sync is fed from it and
    /// activated, both subliminal components are disabled, and the script object is deactivated and
    /// dropped so that SetTimerFromSessionLength ignores it.
    /// </summary>
    public void initFromMindMassagePrefab(GameObject mindMassagePrefab) {
        
        GameObject mmInstance = GameObject.Instantiate(mindMassagePrefab);
       
        MindMassage mmComponent = mmInstance.GetComponent<MindMassage>();

        MindSyncManager.InitFromMindMassage(mmComponent);
        // Setting this makes StartSession skip the file upgrade, since no session object exists on
        // this path.
        OverrideForHardCodedSession = true;
        SessionIsLooping = false;
        

        MindSyncManager.gameObject.SetActive(true);
        TextSubliminalsManager.enabled = false;
        PictureSubliminalManager.enabled = false;

        HypnoScript.gameObject.SetActive(false);
        HypnoScript = null;

        // Preset length from the prefab. SetTimerFromSessionLength still replaces it with the clip
        // length if a clip is assigned, and falls back when it is below 1.
        sessionLength = mmComponent.GetLength();
        SetTimerFromSessionLength();

        initialized = true;

    }
    

    /// <summary>
    /// Loads a session file and configures every component from it. Media live in a folder named
    /// after the file without its extension: for example, ".../Relax.session" uses
    /// persistentDataPath + "/.v1Sessions/Relax/", with pictures in "sublimpics/" and the audio
    /// path relative to that folder. Without audio the session is initialized at once; otherwise
    /// initialization waits for the audio coroutine.
    /// </summary>
    public void initFromSessionFile(string sessionFile) {
        // Kept so that StartSession can rewrite the same file.
        this.sessionFile = sessionFile;

        string sessionPkgDataPath = Application.persistentDataPath + "/.v1Sessions";
        string sessionFolderpath;
        string sessionFullPath;

        sessionFullPath = sessionFile;
        sessionFolderpath = sessionPkgDataPath + "/" + Path.GetFileNameWithoutExtension(sessionFullPath);
        sessionFolderpath = sessionFolderpath + "/";


        // SessionBinder limits deserialization to the session types; any other type throws and
        // lands in the catch below.
        BinaryFormatter s_Binaryformatter = new BinaryFormatter { Binder = new SessionBinder() };
        FileStream s_File = File.Open(sessionFullPath, FileMode.Open);
        Session_1_1 s_Sessionfile = null;
        try {
        // Objects are read in the order StartSession writes them: the core Session first and, when
        // its formatVersion is 1, a SessionAddendumV1 carrying the stored lengths. Other versions
        // get no addendum, and their lengths stay 0.
        Session s_Tmp = (Session)s_Binaryformatter.Deserialize(s_File);
            if (s_Tmp.formatVersion == 1) {
                SessionAddendumV1 s_Tmp2 = (SessionAddendumV1)s_Binaryformatter.Deserialize(s_File);
                s_Sessionfile = new Session_1_1(s_Tmp, s_Tmp2);

            } else {
                s_Sessionfile = new Session_1_1(s_Tmp, null);
            }
        }catch(Exception e) {
            // A failed read only logs. Session stays null, so the method returns below without
            // configuring anything or setting initialized, and Update never starts.
            Debug.LogError(e.Message);
        }
        
        s_File.Close();

        session = s_Sessionfile;
        if (session == null) {
            return;
        }

        GeneralManager generalManager = FindObjectOfType<GeneralManager>();
        

        //looping
        SessionIsLooping = session.IsLooping;
        // An override from GeneralManager replaces the file's looping flag.
        if (generalManager.overrideIsSet) {
            SessionIsLooping = generalManager.overrideShouldLoop;
        }


        //choose spiral
        if (!string.IsNullOrEmpty(s_Sessionfile.HypnoticEffect)) {
            SpiralChanger.SetSpiral(s_Sessionfile.HypnoticEffect);
        }

        //setup brainsync
        Session.MindSyncSettings s_MindSync;
        s_MindSync = s_Sessionfile.mindSyncSettings;
        // Brain-sync runs only if the file enables at least one of binaural beats, isochronic
        // tones or slow strobe. Otherwise its object is deactivated, which also makes StartSession
        // and RestartSession skip it.
        if (s_MindSync != null && (s_MindSync.UseBinauralBeats || s_MindSync.UseIsochronicTones || s_MindSync.UseSlowStrobe)) {
            MindSyncManager.InitFromFileSettings(s_MindSync);
        } else {
            MindSyncManager.gameObject.SetActive(false);
        }

        //setup textSubliminals
        if (s_Sessionfile.textSubliminals != null && !string.IsNullOrEmpty(s_Sessionfile.textSubliminals.Subliminals)) {
            // Text subliminals need non-empty text; custom display settings are applied only when
            // the file has them.
            Session.TextSubliminals w_SubsessionText = s_Sessionfile.textSubliminals;
            TextSubliminalsManager.SetupWithNewSublims(w_SubsessionText.Subliminals);

            if (session.TextSubliminalsSettings != null) {
                TextSubliminalsManager.SetSubliminalSettings(session.TextSubliminalsSettings);
            }

            TextSubliminalsManager.gameObject.SetActive(true);
        } else {
            TextSubliminalsManager.enabled = false;
        }

        //setup pictureSubliminals
        if (Directory.Exists(sessionFolderpath + "sublimpics/")) {
            // Every file in the sublimpics folder is handed over as a subliminal picture; an
            // absent or empty folder disables the component.
            List<string> subpicpaths = new List<string>();
            subpicpaths.AddRange(Directory.GetFiles(sessionFolderpath + "sublimpics/"));
            if (subpicpaths.Count > 0) {
                PictureSubliminalManager.LoadSubliminalPictures(subpicpaths.ToArray());

                if (session.ImageSubliminalsSettings != null) {
                    PictureSubliminalManager.SetSubliminalSettings(session.ImageSubliminalsSettings);
                }
                PictureSubliminalManager.gameObject.SetActive(true);
            } else {
                PictureSubliminalManager.enabled = false;
            }

        } else {
            PictureSubliminalManager.enabled = false;
        }
        //setup hypnoscript
        bool w_hypnoscriptAvailable = !string.IsNullOrEmpty(session.textScript);
        // The script object is active only when the file contains script text.
        HypnoScript.gameObject.SetActive(w_hypnoscriptAvailable);
        if (w_hypnoscriptAvailable) {
            // This load result decides whether SetTimerFromSessionLength counts the script length.
            hypnoScriptLoaded = HypnoScript.InitWithTextScript(session.textScript);
        }

        //load audiofile
        if (session.audiofile!=null && !string.IsNullOrEmpty(session.audiofile.Path)) {
            // The extension is compared in lower case to pick the decoder, so ".OGG" and ".ogg"
            // both select Ogg. An unknown or missing extension only logs, so neither the timer nor
            // initialized is set.
            string audiofilepath = sessionFolderpath + session.audiofile.Path;
            Debug.Log("audiofilepath: "+ audiofilepath);
            string w_extension = Path.GetExtension(audiofilepath);
            
            if (!string.IsNullOrEmpty(w_extension)) {

                switch (w_extension.ToLowerInvariant()) {
                    case ".ogg":

                        StartCoroutine(LoadClipViaRacl(audiofilepath, RuntimeAudioClipLoader.SelectDecoder.Ogg));
                        break;
                    case ".mp3":

                        StartCoroutine(LoadClipViaRacl(audiofilepath, RuntimeAudioClipLoader.SelectDecoder.MP3));
                        break;
                    case ".wav":

                        StartCoroutine(LoadClipViaRacl(audiofilepath, RuntimeAudioClipLoader.SelectDecoder.WAV));
                        break;
                    default:
                        Debug.Log("unsupported file type: " + w_extension);
                        break;

                }


            }
        } else {
            // Without audio, the length comes at once from the script, from brain-sync or from the
            // 600-second default.
            SetTimerFromSessionLength();
            initialized = true;
        }
    }

    /// <summary>
    /// Reads the audio file fully through a file URI, then decodes the bytes in memory with the
    /// chosen decoder. If decoding fails, it retries with Unity's own loader via loadClip2020. A
    /// zero-byte read only logs and leaves the session uninitialized.
    /// </summary>
    private IEnumerator LoadClipViaRacl(string audiofilepath, RuntimeAudioClipLoader.SelectDecoder decoder) {
        yield return Ninja.JumpToUnity;
        
        Debug.Log("loadClip " + audiofilepath);
        // Uri turns the local path into an absolute file URI, which WWW accepts.
        Uri uri = new Uri(audiofilepath);
        string urlpath = uri.AbsoluteUri;

        WWW loader = new WWW(urlpath);
        // Polled once per frame until the read completes.
        while (!loader.isDone) {
            yield return new WaitForEndOfFrame();
        }

        if (loader.bytes.Length == 0) {
            Debug.Log("Error: downloaded zero bytes from "+urlpath);
        } else {
            Debug.Log("Loading "+urlpath);
            // Decoding streams on the Unity thread and prefers the managed decoder; the clip is
            // named after its path.
            RuntimeAudioClipLoader.AudioLoaderConfig w_rconfig = new RuntimeAudioClipLoader.AudioLoaderConfig {
                DataStream = new MemoryStream(loader.bytes),
                PreferredDecoder = RuntimeAudioClipLoader.PreferredDecoder.PreferManaged,
                UnityAudioClipName = audiofilepath,
                LoadMethod = RuntimeAudioClipLoader.LoadMethod.StreamInUnityThread,
                AudioFormat = decoder
            };

            RuntimeAudioClipLoader.AudioLoader w_loader = new RuntimeAudioClipLoader.AudioLoader(w_rconfig);

            w_loader.OnLoadingAborted += () => {
                Debug.Log("Loading aborted.");
            };

            w_loader.OnLoadingDone += () => {
                Debug.Log("Loading done.");
            };

            // The fallback maps the decoder to Unity's AudioType (Ogg to OGGVORBIS, WAV to WAV,
            // anything else to MPEG). If it succeeds, it sets the clip, the timer and initialized
            // again.
            w_loader.OnLoadingFailed += (exception) => {
                Debug.Log("Loading has failed: " + exception.Message);

                StartCoroutine(loadClip2020(audiofilepath, decoder == RuntimeAudioClipLoader.SelectDecoder.Ogg ? AudioType.OGGVORBIS : decoder == RuntimeAudioClipLoader.SelectDecoder.WAV ? AudioType.WAV : AudioType.MPEG));

            };

            // The clip is assigned before loading starts, so SetTimerFromSessionLength can read
            // its length from AudioFile one frame later.
            this.AudioFile.clip = w_loader.AudioClip;

            w_loader.StartLoading();
            yield return 0;
            // With a clip present, this sets the length from it and also sets initialized.
            SetTimerFromSessionLength();
        }
        loader.Dispose();



    }

    private IEnumerator loadClip(string path) {
        Debug.Log("loadClip " + path);
        Uri uri = new Uri(path);
        string urlpath = uri.AbsoluteUri;
        Debug.Log("urlpath: " + urlpath);

        if (Uri.TryCreate(urlpath, UriKind.Absolute, out uri)) {
            // The URI is well formed.
            WWW www = new WWW(urlpath);
            AudioClip clip = www.GetAudioClip(false);
            while (clip.loadState != AudioDataLoadState.Loaded) {
                Debug.Log("loading file... " + clip.loadState);
                yield return www;

            }

            this.AudioFile.clip = clip;
            SetTimerFromSessionLength();
            initialized = true;

        } else {
            Debug.LogError("loadClip of \"" + path + "\" failed");

        }
    }



    /// <summary>
    /// Loads through UnityWebRequestMultimedia with an explicit AudioType. A network error only
    /// logs and leaves initialization unset; otherwise the downloaded clip is installed and the
    /// session initialized.
    /// </summary>
    private IEnumerator loadClip2020(string path, AudioType audioType) {
        Debug.Log("loadClip2020 " + path);
        // The using block disposes the request once the clip has been taken.
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(path, audioType)) {
            yield return www.Send();
            if (www.isNetworkError) {
                Debug.Log(www.error);
            } else {
                AudioFile.clip = DownloadHandlerAudioClip.GetContent(www);
                SetTimerFromSessionLength();
                initialized = true;
            }
        }
    }



    /// <summary>
    /// Derives sessionLength and arms the start countdown. Precedence: the audio clip length,
    /// raised to the script length when the script loaded or the hard-coded flag is set, then the
    /// brain-sync custom length, then 600 seconds. Demo mode caps the result at SESSION_MAX_LENGTH.
    /// For example, a 300 s clip with a 420 s script gives 420; no clip, no script and a custom
    /// length of 0 give 600; 2400 in demo mode becomes 1800.
    /// </summary>
    private void SetTimerFromSessionLength() {
        if (AudioFile != null && AudioFile.clip != null) {
            sessionLength = AudioFile.clip.length;
            Debug.Log("setting sessionLength from audioclip: " + sessionLength);
            initialized = true;
        } 



        if (HypnoScript != null) {
            if (hypnoScriptLoaded || OverrideForHardCodedSession) {
                // Max keeps the longer of clip and script, so neither is cut short.
                sessionLength = Mathf.Max(sessionLength, HypnoScript.getLength());
                Debug.Log("setting sessionLength from MAX(HypnoScript,audioclip): " + sessionLength);
                initialized = true;
            }

        }


        // A preset length of at least 1 with no clip or script passes through here without setting
        // initialized, so callers on that path set it themselves.
        if (sessionLength < 1) {
            sessionLength = MindSyncManager.GetCustomLength();
            if(sessionLength < 1) {
                sessionLength = 600; // 10 minute default if everything else fails
            }
            Debug.Log("setting sessionLength: " + sessionLength);
            initialized = true;
        }

        if (GeneralManager.isDemoMode()) {
            if (sessionLength > SESSION_MAX_LENGTH) {
                sessionLength = SESSION_MAX_LENGTH;
            }
        }



        // Every call restarts the start delay.
        timer = SecondsToStart;

    }

    /// <summary>
    /// Two-stage countdown. The first expiry starts the session, which reloads timer with
    /// sessionLength; the next expiry restarts when looping and quits otherwise. After a quit,
    /// timer stays at or below 0, so Update does nothing more.
    /// </summary>
    void Update() {
        if (!initialized) {
            return;
        }

        if (timer > 0) {
            timer -= Time.deltaTime;
            if (timer <= 0) {
                if (!sessionRunning) {
                    StartSession();
                } else {
                    sessionRunning = false;
                    if (SessionIsLooping) {
                        RestartSession();
                        timer = sessionLength;

                    } else {
                        QuitSession();

                    }
                }
            }
        }
    }

    /// <summary>
    /// Exits through the scene's QuitSessionOnEscape; if none exists, nothing happens and the
    /// session simply stays stopped.
    /// </summary>
    private void QuitSession() {
        QuitSessionOnEscape quitSessionOnEscape = FindObjectOfType<QuitSessionOnEscape>();
        if (quitSessionOnEscape) {
            quitSessionOnEscape.ExitSession();
        }
    }



    /// <summary>
    /// Starts another pass with the same steps as StartSession, minus the VR quality reset and the
    /// file upgrade.
    /// </summary>
    void RestartSession() {
        sessionRunning = true;
        timer = sessionLength;

        if (AudioFile != null) {
            AudioFile.Play();
        }

        if (HypnoScript != null) {
            HypnoScript.RestartScript();
        }

        if (MindSyncManager != null && MindSyncManager.isActiveAndEnabled) {
            // Looping sessions pass -1 to brain-sync instead of a length.
            MindSyncManager.SetSessionTime(SessionIsLooping ? -1 : sessionLength);
            if (OverrideForHardCodedSession) {
                MindSyncManager.HardcodedSessionStartNow();
            } else {
                MindSyncManager.StartNow();
            }
        }
    }


    /// <summary>
    /// Starts the first pass: resets VR quality, upgrades an older session file when needed, then
    /// arms timer with sessionLength and starts audio, script and brain-sync.
    /// </summary>
    void StartSession() {

        MmmVrManager mmmVrManager = FindObjectOfType<MmmVrManager>();
        if (mmmVrManager) {
            mmmVrManager.resetQuality();
        }

        //fill up legacy sessions with addendum fields:
        if (!OverrideForHardCodedSession && session.Audiolength <= 0 && (session.mindSyncSettings == null || session.mindSyncSettings.CustomLength <= 0) && session.textscriptLength<=0) {

            // Reached only for file sessions whose stored audio, brain-sync and script lengths are
            // all 0 or below. The hard-coded test comes first, so scene and prefab sessions, which
            // have no session object, never read it. Each known length is then copied in from the
            // loaded components.
            if (AudioFile != null && AudioFile.clip != null) {
                session.Audiolength = AudioFile.clip.length;
            }
            if (HypnoScript != null && hypnoScriptLoaded) {
                session.textscriptLength = HypnoScript.getLength();
            }

            if (session.mindSyncSettings != null) {
                // This writes into the mindSyncSettings object that the session holds.
                session.mindSyncSettings.CustomLength = MindSyncManager.GetCustomLength();
            }
            // Version 1 makes the next initFromSessionFile read the addendum written below.
            session.formatVersion = 1;

            //save session:
            string sessionFullPath;

            sessionFullPath = sessionFile;

            BinaryFormatter bf = new BinaryFormatter();
            // Truncate empties the existing file; the two objects are then written in the order
            // initFromSessionFile reads them.
            FileStream file = File.Open(sessionFullPath, FileMode.Truncate);
            bf.Serialize(file, session.getSessionCore());
            bf.Serialize(file, session.getAddedndumV1());
            file.Close();


        }

        sessionRunning = true;
        timer = sessionLength;

        if (AudioFile != null) {
            AudioFile.Play();
        }

        if (HypnoScript != null) {
            HypnoScript.RestartScript();
        }

        if (MindSyncManager != null && MindSyncManager.isActiveAndEnabled) {
            MindSyncManager.SetSessionTime(SessionIsLooping ? -1 : sessionLength);
            if (OverrideForHardCodedSession) {
                MindSyncManager.HardcodedSessionStartNow();
            } else {
                MindSyncManager.StartNow();
            }
        }
    }
   
    // a session file holds a Session (and its addendum): no other type is read from it
    private class SessionBinder : SerializationBinder {
        private static readonly Type[] sessionTypes = { typeof(Session), typeof(Session.AudioFile), typeof(Session.TextSubliminals),
            typeof(Session.MindSyncSettings), typeof(Session.SubliminalSettings), typeof(SessionAddendumV1) };

        /// <summary>
        /// Matches on the full type name only and ignores the assembly name; nested types such as
        /// Session.AudioFile are compared by their FullName.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName) {
            foreach (Type sessionType in sessionTypes) {
                if (sessionType.FullName == typeName) {
                    return sessionType;
                }
            }
            throw new SerializationException("not a session type: " + typeName);
        }
    }
}
