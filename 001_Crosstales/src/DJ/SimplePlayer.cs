/*
 * Wraps one Turntable and one record Set behind the BasePlayer interface so callers can browse,
 * filter and play records. Almost every property forwards to the Turntable and returns a fixed
 * fallback when none is assigned. Record queries go to the Set through getFilter, which picks an
 * explicit filter first, then the global Filter, then none. OnEnable wires Turntable and Set
 * events to the handlers at the bottom, which raise this player's own events and drive endless
 * play by calling Next or Previous again when a record ends or fails. Play throttles rapid calls,
 * stops the turntable, loads a record if needed and starts playback after a delay, while Update
 * watches the global Filter for changes every frame, including edit mode because of
 * ExecuteInEditMode.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Util;
using Crosstales.DJ.Set;

namespace Crosstales.DJ
{
   /// <summary>Simple player with 'Turntable'.</summary>
   [ExecuteInEditMode]
   [HelpURL("https://www.docs.example/api/simple_player.html")]
   public class SimplePlayer : BasePlayer
   {
      #region Variables

      /// <summary>'Set' from the scene.</summary>
      [Header("General Settings")]
      [Tooltip("'Set' from the scene.")]
      public BaseSet Set;

      /// <summary>'Turntable' from the scene.</summary>
      [Tooltip("'Turntable' from the scene.")]
      public Turntable Turntable;

      /// <summary>Enable endless play (default: true).</summary>
      [Tooltip("Enable endless play (default: true).")]
      public bool PlayEndless = true;

      /// <summary>Global RecordFilter (active if no explicit filter is given).</summary>
      [Tooltip("Global RecordFilter (active if no explicit filter is given).")]
      public RecordFilter Filter;

      /// <summary>Play the turntable on start (default: false).</summary>
      [Header("Behaviour Settings")]
      [Tooltip("Play the turntable on start (default: false).")]
      public bool PlayOnStart;

      /// <summary>Plays a random record on start (default: false).</summary>
      [Tooltip("Plays a random record on start (default: false).")]
      public bool PlayRandom;

      /// <summary>
      /// Set once onRecordsChange has served the PlayOnStart request, so later changes to the
      /// record list do not start playback again.
      /// </summary>
      private bool playedOnStart;

      /// <summary>
      /// Separate RecordFilter built from Filter in Start and Update. Update compares it with
      /// Filter every frame to notice when Filter is cleared, assigned or no longer equal, and then
      /// calls onFilterChange.
      /// </summary>
      private RecordFilter currentFilter;

      /// <summary>
      /// False from Play until the next Stop. playEndless checks it, so a stopped player never
      /// advances by itself. It starts as true, so nothing advances automatically before the first
      /// Play.
      /// </summary>
      private bool stopped = true;

      /// <summary>
      /// Real time of the last accepted Play call. Starting at float.MinValue means float.MinValue
      /// plus PLAY_CALL_SPEED is still far below any real time, so the first Play always passes the
      /// throttle.
      /// </summary>
      private float lastPlaytime = float.MinValue;

      /// <summary>
      /// Direction of the most recent Next or Previous call, which playEndless repeats. After one
      /// Previous, endless play keeps stepping backwards until Next is called.
      /// </summary>
      private bool isDirectionNext = true;

      #endregion


      #region Properties

      /// <summary>
      /// Property wrapper for the serialized PlayRandom field, which Play, the parameterless Next
      /// and Previous, playEndless and the record-selection handlers all read.
      /// </summary>
      public bool isPlayRandom { get { return PlayRandom; } set { PlayRandom = value; } }

      public bool isPlayEndless { get { return PlayEndless; } set { PlayEndless = value; } }

      /// <summary>List of all 'Records' in the 'Set'.</summary>
      public List<Record> Records
      {
         // Applies only the global Filter, via getFilter, and passes false as the first argument
         // to Set.RecordsByName. Without a Set it returns a new empty list, never null.
         get
         {
            if (Set != null)
            {
               return Set.RecordsByName(false, getFilter());
            }

            return new List<Record>();
         }
      }

      /// <summary>Returns if the 'Set' is ready.</summary>
      public bool isReady
      {
         get
         {
            if (Set != null)
            {
               return Set.isReady;
            }

            return false;
         }
      }

      /// <summary>Returns the total playtime of all 'Records'.</summary>
      public double TotalPlaytime
      {
         get
         {
            if (Set != null)
            {
               return Set.TotalPlaytime;
            }

            return 0;
         }
      }

      /// <summary>Returns the total size of all 'Records'.</summary>
      public long TotalSize
      {
         get
         {
            if (Set != null)
            {
               return Set.TotalSize;
            }

            return 0;
         }
      }

      /// <summary>
      /// Reading or assigning the current record goes straight to the Turntable. With no Turntable
      /// the getter returns null and the setter does nothing.
      /// </summary>
      public override Record CurrentRecord
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.Record;
            }

            return null;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.Record = value;
            }
         }
      }

      /// <summary>
      /// Like the other forwarding setters below, this one discards the value when Turntable is
      /// null, so a setting made before a Turntable exists is not remembered.
      /// </summary>
      public override bool isLoop
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.isLoop;
            }

            return false;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.isLoop = value;
            }
         }
      }

      public override bool isHandleFocus
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.isHandleFocus;
            }

            return false;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.isHandleFocus = value;
            }
         }
      }

      public override bool isCaching
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.isCaching;
            }

            return false;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.isCaching = value;
            }
         }
      }

      /// <summary>
      /// Without a Turntable the Config defaults are reported instead of zero, so callers still see
      /// a usable chunk or cache size.
      /// </summary>
      public override int CurrentChunkSize
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.CurrentChunkSize;
            }

            return Config.DEFAULT_CHUNKSIZE;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.CurrentChunkSize = value;
            }
         }
      }

      public override int CurrentCacheStreamSize
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.CurrentCacheStreamSize;
            }

            return Config.DEFAULT_CACHESTREAMSIZE;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.CurrentCacheStreamSize = value;
            }
         }
      }

      public override bool isCaptureDataStream
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.isCaptureDataStream;
            }

            return false;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.isCaptureDataStream = value;
            }
         }
      }

      /// <summary>
      /// The fallback here is true, while the other boolean flags in this class fall back to false.
      /// </summary>
      public override bool isForceInternalCodecs
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.isForceInternalCodecs;
            }

            return true;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.isForceInternalCodecs = value;
            }
         }
      }

      /// <summary>
      /// The setter discards its value, and the AudioSource always comes from the Turntable.
      /// </summary>
      public override AudioSource Source { get => Turntable != null ? Turntable.Source : null; set { } }

      public override float Position
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.Position;
            }

            return 0f;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.Position = value;
            }
         }
      }

      public override int SamplePosition
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.SamplePosition;
            }

            return 0;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.SamplePosition = value;
            }
         }
      }

      public override float Elapsed
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.Elapsed;
            }

            return 0f;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.Elapsed = value;
            }
         }
      }

      public override float Duration
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.Duration;
            }

            return 0f;
         }
      }

      public override int Samples
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.Samples;
            }

            return 0;
         }
      }

      /// <summary>
      /// Codec and BufferProgress are read-only here: their setters are empty, and the values come
      /// from the Turntable, with MP3_NLayer and 0 as the fallbacks.
      /// </summary>
      public override AudioCodec Codec
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.Codec;
            }

            return AudioCodec.MP3_NLayer;
         }

         set
         {
            // read-only
         }
      }

      public override float BufferProgress
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.BufferProgress;
            }

            return 0f;
         }

         set
         {
            // read-only
         }
      }

      public override bool isPlayback
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.isPlayback;
            }

            return false;
         }
      }

      public override bool isAudioPlaying
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.isAudioPlaying;
            }

            return false;
         }
      }

      public override bool isBuffering
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.isBuffering;
            }

            return false;
         }
      }

      public override bool isPaused
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.isPaused;
            }

            return false;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.isPaused = value;
            }
         }
      }

      /// <summary>
      /// The setter ignores assigned streams. Only the Turntable's own stream is ever exposed.
      /// </summary>
      public override MemoryCacheStream DataStream
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.DataStream;
            }

            return null;
         }

         set
         {
         }
      }

      /// <summary>
      /// Without a Turntable the format is reported as 2 channels at 44100 Hz.
      /// </summary>
      public override int Channels
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.Channels;
            }

            return 2;
         }
      }

      public override int SampleRate
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.SampleRate;
            }

            return 44100;
         }
      }

      /// <summary>
      /// Volume and Pitch fall back to 1 and StereoPan to 0, which are neutral values when no
      /// Turntable exists.
      /// </summary>
      public override float Volume
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.Volume;
            }

            return 1f;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.Volume = value;
            }
         }
      }

      public override float Pitch
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.Pitch;
            }

            return 1f;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.Pitch = value;
            }
         }
      }

      public override float StereoPan
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.StereoPan;
            }

            return 0f;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.StereoPan = value;
            }
         }
      }

      public override bool isMuted
      {
         get
         {
            if (Turntable != null)
            {
               return Turntable.isMuted;
            }

            return false;
         }

         set
         {
            if (Turntable != null)
            {
               Turntable.isMuted = value;
            }
         }
      }


      #endregion


      #region Events

      /// <summary>
      /// Raised from onRecordChange, onFilterChange, onRecordsChange and onErrorProvider
      /// respectively. Each raiser checks for subscribers before invoking.
      /// </summary>
      public event RecordChange OnRecordChange;

      public event FilterChange OnFilterChange;

      public event RecordsChange OnRecordsChange;

      public event ErrorProvider OnErrorProvider;

      #endregion


      #region MonoBehaviour methods

      /// <summary>
      /// Takes the first snapshot of Filter, so the first Update does not report a change for a
      /// filter that was already assigned in the Inspector.
      /// </summary>
      public void Start()
      {
         if (Filter != null)
         {
            currentFilter = new RecordFilter(Filter);
         }
      }

      /// <summary>
      /// &amp;&amp; binds tighter than ||, so the second test reads as (Filter set and no snapshot)
      /// or (snapshot exists and differs from Filter). Example: assigning Filter at runtime while
      /// currentFilter is null takes the second branch, builds a new snapshot and calls
      /// onFilterChange, which loads a newly picked record into the Turntable.
      /// </summary>
      public void Update()
      {
         if (Filter == null && currentFilter != null)
         {
            currentFilter = null;
            onFilterChange();
         }
         else if (Filter != null && currentFilter == null || (currentFilter != null && !currentFilter.Equals(Filter)))
         {
            currentFilter = new RecordFilter(Filter);
            onFilterChange();
         }
      }

      /// <summary>
      /// Handlers are attached only if both Set and Turntable exist when the component is enabled.
      /// Assigning them later has no effect until the component is disabled and enabled again. The
      /// error is logged only outside editor mode.
      /// </summary>
      public void OnEnable()
      {
         if (Set != null && Turntable != null)
         {
            Turntable.OnPlaybackStart += onPlaybackStart;
            Turntable.OnPlaybackEnd += onPlaybackEnd;
            Turntable.OnAudioStart += onAudioStart;
            Turntable.OnAudioEnd += onAudioEnd;
            Turntable.OnAudioPlayTimeUpdate += onAudioPlayTimeUpdate;
            Turntable.OnBufferingStart += onBufferingStart;
            Turntable.OnBufferingEnd += onBufferingEnd;
            Turntable.OnBufferingProgressUpdate += onBufferingProgressUpdate;
            Turntable.OnErrorInfo += onErrorInfo;

            Set.OnFilterChange += onFilterChange;
            Set.OnRecordsChange += onRecordsChange;
            Set.OnErrorProvider += onErrorProvider;
         }
         else
         {
            if (!BaseHelper.isEditorMode)
            {
               Debug.LogError("'Set' or 'Turntable' are null!");
            }
         }
      }

      /// <summary>
      /// Removes exactly the handlers OnEnable added, under the same condition. An enable and
      /// disable cycle therefore leaves no handler attached twice, as long as Set and Turntable are
      /// the same objects at both times.
      /// </summary>
      public void OnDisable()
      {
         if (Set != null && Turntable != null)
         {
            Turntable.OnPlaybackStart -= onPlaybackStart;
            Turntable.OnPlaybackEnd -= onPlaybackEnd;
            Turntable.OnAudioStart -= onAudioStart;
            Turntable.OnAudioEnd -= onAudioEnd;
            Turntable.OnAudioPlayTimeUpdate -= onAudioPlayTimeUpdate;
            Turntable.OnBufferingStart -= onBufferingStart;
            Turntable.OnBufferingEnd -= onBufferingEnd;
            Turntable.OnBufferingProgressUpdate -= onBufferingProgressUpdate;
            Turntable.OnErrorInfo -= onErrorInfo;

            Set.OnFilterChange -= onFilterChange;
            Set.OnRecordsChange -= onRecordsChange;
            Set.OnErrorProvider -= onErrorProvider;
         }
      }

      #endregion


      #region Public methods

      /// <summary>Returns a list of all 'Records' in the 'Set' (optional: random).</summary>
      /// <param name="random">Random mode (default: false, optional).</param>
      /// <param name="filter">Filter the records by name, BPM, length and genres (optional).</param>
      /// <returns>List of all 'Records' in the 'Set' (can be empty).</returns>
      public List<Record> GetRecords(bool random = false, RecordFilter filter = null)
      {
         // An explicit filter is used only when it is filtering. Otherwise the global Filter
         // applies, as decided by getFilter. Without a Set the result is an empty list.
         if (Set != null)
         {
            return Set.GetRecords(random, getFilter(filter));
         }

         return new List<Record>();
      }

      /// <summary>Returns the number of all 'Records'.</summary>
      /// <param name="filter">Filter the records by name, BPM, length and genres (optional).</param>
      /// <returns>Number of all 'Records'.</returns>
      public int CountRecords(RecordFilter filter = null)
      {
         // Follows the same filter rules as GetRecords. Without a Set, the count, playtime and
         // size queries here and below all return 0.
         if (Set != null)
         {
            return Set.CountRecords(getFilter(filter));
         }

         return 0;
      }

      /// <summary>Returns the total playtime of all 'Records'.</summary>
      /// <param name="filter">Filter the records by name, BPM, length and genres (optional).</param>
      /// <returns>Total playtime of all 'Records'.</returns>
      public double PlaytimeRecords(RecordFilter filter = null)
      {
         if (Set != null)
         {
            return Set.PlaytimeRecords(getFilter(filter));
         }

         return 0;
      }

      /// <summary>Returns the total size of all 'Records'.</summary>
      /// <param name="filter">Filter the records by name, BPM, length and genres (optional).</param>
      /// <returns>Total size of all 'Records'.</returns>
      public long SizeRecords(RecordFilter filter = null)
      {
         if (Set != null)
         {
            return Set.SizeRecords(getFilter(filter));
         }

         return 0;
      }

      /// <summary>Change to the next 'Record'.</summary>
      /// <param name="random">Random mode (default: false).</param>
      /// <param name="filter">Filter the records by name, BPM, length and genres (optional).</param>
      public void Next(bool random, RecordFilter filter = null)
      {
         // The direction is recorded even when Set or Turntable is missing, so a later endless
         // step still follows it.
         isDirectionNext = true;

         if (Set != null && Turntable != null)
         {
            // The Set chooses the record, and Play then stops the current one and starts this one.
            // If the Play throttle rejects the call, the Turntable keeps the new record but does
            // not start it.
            Turntable.Record = Set.Next(random, getFilter(filter));
            Play();
         }
      }

      /// <summary>Change to the previous 'Record'.</summary>
      /// <param name="random">Random mode (default: false).</param>
      /// <param name="filter">Filter the records by name, BPM, length and genres (optional).</param>
      public void Previous(bool random, RecordFilter filter = null)
      {
         // Mirrors Next, but marks the direction as backwards for playEndless.
         isDirectionNext = false;

         if (Set != null && Turntable != null)
         {
            Turntable.Record = Set.Previous(random, getFilter(filter));
            Play();
         }
      }
      #endregion


      #region Implemented methods

      public override void Play()
      {
         if (Turntable != null)
         {
            float time = Time.realtimeSinceStartup;

            // Calls that come closer together than PLAY_CALL_SPEED seconds of real time are
            // rejected with a warning. Time.realtimeSinceStartup keeps counting even when
            // timeScale is 0.
            if (lastPlaytime + Constants.PLAY_CALL_SPEED < time)
            {
               lastPlaytime = time;

               // Stop runs first, so the previous record is halted and stopped is set before it is
               // cleared below.
               Stop();

               // && binds tighter than ||, so a record is replaced only when it is missing or has
               // neither a FilePath nor a Clip. The replacement is the Set's next record, chosen
               // under PlayRandom and the global Filter.
               if (Turntable.Record == null || string.IsNullOrEmpty(Turntable.Record.FilePath) && Turntable.Record.Clip == null)
               {
                  Turntable.Record = Set.Next(PlayRandom, getFilter());
               }

               stopped = false;

               // The Turntable is started through Invoke after INVOKE_DELAY seconds, and only
               // outside editor mode. In edit mode Play only prepares the record and clears
               // stopped.
               if (!BaseHelper.isEditorMode)
               {
                  Invoke(nameof(play), Constants.INVOKE_DELAY);
               }
            }
            else
            {
               Debug.LogWarning("'Play' called too fast - please slow down!");
            }
         }
      }

      /// <summary>
      /// The parameterless overrides use PlayRandom and the global Filter.
      /// </summary>
      public override void Next()
      {
         Next(PlayRandom, null);
      }

      public override void Previous()
      {
         Previous(PlayRandom, null);
      }

      public override void Pause()
      {
         if (Turntable != null)
         {
            Turntable.Pause();
         }
      }

      public override void UnPause()
      {
         if (Turntable != null)
         {
            Turntable.UnPause();
         }
      }

      /// <summary>
      /// stopped is set only when a Turntable exists. Without one, the flag keeps its previous
      /// value.
      /// </summary>
      public override void Stop()
      {
         if (Turntable != null)
         {
            Turntable.Stop();

            stopped = true;
         }
      }

      public override void Silence()
      {
         if (Turntable != null)
         {
            Turntable.Silence();
         }
      }

      public override void Restart()
      {
         if (Turntable != null)
         {
            Turntable.Restart();
         }
      }

      public override void Mute()
      {
         if (Turntable != null)
         {
            Turntable.Mute();
         }
      }

      public override void UnMute()
      {
         if (Turntable != null)
         {
            Turntable.UnMute();
         }
      }

      #endregion

      #region Protected methods

      /// <summary>
      /// Target of the delayed Invoke in Play. It is referenced with nameof, so renaming the method
      /// keeps that call working.
      /// </summary>
      private void play()
      {
         Turntable.Play();
      }

      /// <summary>
      /// Order of precedence: a filtering explicit filter, then a filtering global Filter, then
      /// null. Example: an explicit filter whose isFiltering is false while Filter is filtering
      /// returns Filter, and if neither is filtering, the Set receives null.
      /// </summary>
      private RecordFilter getFilter(RecordFilter filter = null)
      {
         if (filter != null && filter.isFiltering)
         {
            return filter;
         }

         if (Filter != null && Filter.isFiltering)
         {
            return Filter;
         }

         //default for all, including 'null', 'empty' or 'not filtering'
         return null;
      }

      /// <summary>
      /// Advances only when Play has been called and Stop has not been called since, and
      /// PlayEndless is on. Next and Previous record the direction again, pick a record and go
      /// through Play with its throttle.
      /// </summary>
      private void playEndless()
      {
         if (!stopped && PlayEndless)
         {

            if (Config.DEBUG)
            {
               Debug.Log("Endless: ");
            }

            if (isDirectionNext)
            {
               Next(PlayRandom);
            }
            else
            {
               Previous(PlayRandom);
            }
         }
      }

      /// <summary>
      /// This player's OnRecordChange fires when audio actually starts, not when a record is
      /// assigned, and it fires before the base handling.
      /// </summary>
      protected override void onAudioStart(Record record)
      {
         onRecordChange(record);

         base.onAudioStart(record);
      }

      /// <summary>
      /// Only an end where Position is above 0.998 counts as a finished record and triggers the
      /// endless advance. The base handling runs afterwards in every case.
      /// </summary>
      protected override void onAudioEnd(Record record)
      {
         if (Turntable.Position > 0.998f)
         {
            playEndless();
         }

         base.onAudioEnd(record);
      }

      /// <summary>
      /// After the base handler, an error either moves to another record in the current direction
      /// (with PlayEndless) or stops the player. With PlayEndless on but stopped already true,
      /// playEndless does nothing, and Stop is not called either.
      /// </summary>
      protected override void onErrorInfo(Record record, string info)
      {
         base.onErrorInfo(record, info);

         if (PlayEndless)
         {
            playEndless();
         }
         else
         {
            Stop();
         }
      }

      /// <summary>
      /// Called from onAudioStart with the record whose audio has just begun.
      /// </summary>
      protected virtual void onRecordChange(Record newRecord)
      {
         if (Config.DEBUG)
         {
            Debug.Log("onRecordChange: " + newRecord);
         }

         if (OnRecordChange != null)
         {
            OnRecordChange(newRecord);
         }
      }

      /// <summary>
      /// Called from Update and from the Set's OnFilterChange. It replaces the Turntable's record
      /// with one the Set picks under PlayRandom and the current filter, passing -1 as the index,
      /// and then notifies subscribers. It does not start playback.
      /// </summary>
      protected virtual void onFilterChange()
      {
         if (Config.DEBUG)
         {
            Debug.Log("onFilterChange SP");
         }

         Turntable.Record = Set.RecordByIndex(PlayRandom, -1, getFilter());

         if (OnFilterChange != null)
         {
            OnFilterChange();
         }
      }

      /// <summary>
      /// Re-picks the record every time the Set reports new records. PlayOnStart is served here,
      /// outside editor mode, the first time records arrive rather than in Start, and only once
      /// because of playedOnStart.
      /// </summary>
      protected virtual void onRecordsChange()
      {
         if (Config.DEBUG)
         {
            Debug.Log("onRecordsChange SP");
         }

         Turntable.Record = Set.RecordByIndex(PlayRandom, -1, getFilter());

         if (!BaseHelper.isEditorMode)
         {
            if (PlayOnStart && !playedOnStart)
            {
               playedOnStart = true;
               Play();
            }
         }

         if (OnRecordsChange != null)
         {
            OnRecordsChange();
         }
      }

      /// <summary>
      /// Forwards Set errors to subscribers. Unlike onErrorInfo, it neither stops nor advances
      /// playback.
      /// </summary>
      protected virtual void onErrorProvider(string info)
      {
         if (Config.DEBUG)
         {
            Debug.Log("onErrorProvider: " + info);
         }

         if (OnErrorProvider != null)
         {
            OnErrorProvider(info);
         }
      }

      #endregion
   }
}
