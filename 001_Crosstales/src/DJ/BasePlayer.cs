using UnityEngine;
using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Util;

namespace Crosstales.DJ
{
   /// <summary>Base class for all players.</summary>
   public abstract class BasePlayer : MonoBehaviour
   {
      #region Properties

      /// <summary>Current 'Record' of the player.</summary>
      public abstract Record CurrentRecord { get; set; }

      /// <summary>Loop the record.</summary>
      public abstract bool isLoop { get; set; }

      /// <summary>Pause the audio when the application loses the focus.</summary>
      public abstract bool isHandleFocus { get; set; }

      /// <summary>Keep the data of the last record for its next play.</summary>
      public abstract bool isCaching { get; set; }

      /// <summary>Size of a chunk to read (in bytes).</summary>
      public abstract int CurrentChunkSize { get; set; }

      /// <summary>Size of the blocks of the cache stream (in bytes).</summary>
      public abstract int CurrentCacheStreamSize { get; set; }

      /// <summary>Keep the read data in 'DataStream'.</summary>
      public abstract bool isCaptureDataStream { get; set; }

      /// <summary>Decode MP3 and OGG with the internal codecs.</summary>
      public abstract bool isForceInternalCodecs { get; set; }

      /// <summary>AudioSource of the player.</summary>
      public abstract AudioSource Source { get; set; }

      /// <summary>Position of the audio (0-1).</summary>
      public abstract float Position { get; set; }

      /// <summary>Position of the audio in samples.</summary>
      public abstract int SamplePosition { get; set; }

      /// <summary>Elapsed time of the audio (in seconds).</summary>
      public abstract float Elapsed { get; set; }

      /// <summary>Duration of the audio (in seconds).</summary>
      public abstract float Duration { get; }

      /// <summary>Length of the audio in samples.</summary>
      public abstract int Samples { get; }

      /// <summary>Codec of the audio.</summary>
      public abstract AudioCodec Codec { get; set; }

      /// <summary>Buffer progress of the record (0-1).</summary>
      public abstract float BufferProgress { get; set; }

      /// <summary>Is a record in playback (from buffering to the end)?</summary>
      public abstract bool isPlayback { get; }

      /// <summary>Is the audio playing?</summary>
      public abstract bool isAudioPlaying { get; }

      /// <summary>Is the record buffering?</summary>
      public abstract bool isBuffering { get; }

      /// <summary>Is the audio paused?</summary>
      public abstract bool isPaused { get; set; }

      /// <summary>Read data of the record (if 'isCaptureDataStream' is enabled).</summary>
      public abstract MemoryCacheStream DataStream { get; set; }

      /// <summary>Channels of the audio.</summary>
      public abstract int Channels { get; }

      /// <summary>Sample rate of the audio.</summary>
      public abstract int SampleRate { get; }

      /// <summary>Volume of the audio (0-1).</summary>
      public abstract float Volume { get; set; }

      /// <summary>Pitch of the audio.</summary>
      public abstract float Pitch { get; set; }

      /// <summary>Stereo pan of the audio (-1 to 1).</summary>
      public abstract float StereoPan { get; set; }

      /// <summary>Is the audio muted?</summary>
      public abstract bool isMuted { get; set; }

      #endregion


      #region Events

      public event PlaybackStart OnPlaybackStart;

      public event PlaybackEnd OnPlaybackEnd;

      public event AudioStart OnAudioStart;

      public event AudioEnd OnAudioEnd;

      public event AudioPlayTimeUpdate OnAudioPlayTimeUpdate;

      public event BufferingStart OnBufferingStart;

      public event BufferingEnd OnBufferingEnd;

      public event BufferingProgressUpdate OnBufferingProgressUpdate;

      public event ErrorInfo OnErrorInfo;

      #endregion


      #region Public methods

      /// <summary>Plays the current record.</summary>
      public abstract void Play();

      /// <summary>Changes to the next record (players without a set do nothing).</summary>
      public virtual void Next()
      {
      }

      /// <summary>Changes to the previous record (players without a set do nothing).</summary>
      public virtual void Previous()
      {
      }

      /// <summary>Pauses the audio.</summary>
      public abstract void Pause();

      /// <summary>Resumes the paused audio.</summary>
      public abstract void UnPause();

      /// <summary>Stops the playback.</summary>
      public abstract void Stop();

      /// <summary>Silences the audio (volume 0).</summary>
      public abstract void Silence();

      /// <summary>Plays the audio again from its start.</summary>
      public abstract void Restart();

      /// <summary>Mutes the audio.</summary>
      public abstract void Mute();

      /// <summary>Unmutes the audio.</summary>
      public abstract void UnMute();

      #endregion


      #region Event-trigger methods

      protected virtual void onPlaybackStart(Record record)
      {
         if (Config.DEBUG)
            Debug.Log("onPlaybackStart: " + record);

         if (OnPlaybackStart != null)
            OnPlaybackStart(record);
      }

      protected virtual void onPlaybackEnd(Record record)
      {
         if (Config.DEBUG)
            Debug.Log("onPlaybackEnd: " + record);

         if (OnPlaybackEnd != null)
            OnPlaybackEnd(record);
      }

      protected virtual void onAudioStart(Record record)
      {
         if (Config.DEBUG)
            Debug.Log("onAudioStart: " + record);

         if (OnAudioStart != null)
            OnAudioStart(record);
      }

      protected virtual void onAudioEnd(Record record)
      {
         if (Config.DEBUG)
            Debug.Log("onAudioEnd: " + record);

         if (OnAudioEnd != null)
            OnAudioEnd(record);
      }

      protected virtual void onAudioPlayTimeUpdate(Record record, float playtime)
      {
         if (OnAudioPlayTimeUpdate != null)
            OnAudioPlayTimeUpdate(record, playtime);
      }

      protected virtual void onBufferingStart(Record record)
      {
         if (Config.DEBUG)
            Debug.Log("onBufferingStart: " + record);

         if (OnBufferingStart != null)
            OnBufferingStart(record);
      }

      protected virtual void onBufferingEnd(Record record)
      {
         if (Config.DEBUG)
            Debug.Log("onBufferingEnd: " + record);

         if (OnBufferingEnd != null)
            OnBufferingEnd(record);
      }

      protected virtual void onBufferingProgressUpdate(Record record, float progress)
      {
         if (OnBufferingProgressUpdate != null)
            OnBufferingProgressUpdate(record, progress);
      }

      protected virtual void onErrorInfo(Record record, string info)
      {
         Debug.LogError("onErrorInfo: " + record + " - " + info);

         if (OnErrorInfo != null)
            OnErrorInfo(record, info);
      }

      #endregion
   }
}
