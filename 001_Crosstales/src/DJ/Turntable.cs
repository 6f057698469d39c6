/*
 * Plays one record on the deck's AudioSource and reports each stage through the BasePlayer events.
 * Play stops any current playback, bumps a generation counter and starts the play coroutine. The
 * coroutine either uses the record's own clip, or reads MP3/OGG data chunk by chunk into a memory
 * stream and wraps it in a streaming clip, or lets UnityWebRequest load any other format.
 * startAudio then starts the source, and Update ends the playback when the source stops on its own
 * or when a decode callback has recorded an error. Stop and fail both run through release, which
 * stops the coroutine, the input, the decoder and the source.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.IO;
using System.Net;
using NAudio.Wave;
using NLayer;
using NVorbis;
using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Util;

namespace Crosstales.DJ
{
   /// <summary>Turntable (one deck): plays a 'Record' on its AudioSource.</summary>
   public class Turntable : BasePlayer
   {
      #region Variables

      /// <summary>'Record' to play.</summary>
      [Header("Record")]
      [Tooltip("'Record' to play.")]
      public Record Record = new Record();

      /// <summary>Loop the record (default: false).</summary>
      [Header("Behaviour Settings")]
      [Tooltip("Loop the record (default: false).")]
      public bool Loop;

      /// <summary>Pause the audio while the application has no focus (default: false).</summary>
      [Tooltip("Pause the audio while the application has no focus (default: false).")]
      public bool HandleFocus;

      /// <summary>Keep the data of the last record for its next play (default: true).</summary>
      [Tooltip("Keep the data of the last record for its next play (default: true).")]
      public bool Caching = true;

      /// <summary>Size of a chunk to read in bytes (default: Config.DEFAULT_CHUNKSIZE).</summary>
      [Header("Stream Settings")]
      [Tooltip("Size of a chunk to read in bytes (default: Config.DEFAULT_CHUNKSIZE).")]
      public int ChunkSize = Config.DEFAULT_CHUNKSIZE;

      /// <summary>Size of the blocks of the cache stream in bytes (default: Config.DEFAULT_CACHESTREAMSIZE).</summary>
      [Tooltip("Size of the blocks of the cache stream in bytes (default: Config.DEFAULT_CACHESTREAMSIZE).")]
      public int CacheStreamSize = Config.DEFAULT_CACHESTREAMSIZE;

      /// <summary>Keep the read data in 'DataStream' (default: false).</summary>
      [Tooltip("Keep the read data in 'DataStream' (default: false).")]
      public bool CaptureDataStream;

      /// <summary>Decode MP3 and OGG with the internal codecs (default: true).</summary>
      [Tooltip("Decode MP3 and OGG with the internal codecs (default: true).")]
      public bool ForceInternalCodecs = true;

      private AudioSource source;
      private AudioClip clip;
      private Record playing;
      /// <summary>
      /// Incremented by each Play, so Stop can tell whether an event handler it raised has started
      /// a new playback in the meantime.
      /// </summary>
      private int generation;

      /// <summary>
      /// playback spans the whole run, including buffering, while audioPlaying is only true between
      /// startAudio and Stop.
      /// </summary>
      private bool playback;
      private bool audioPlaying;
      private bool buffering;
      private bool paused;
      private bool pausedByFocus;
      /// <summary>
      /// Position that is reported once the audio has stopped; Stop stores it there.
      /// </summary>
      private float lastPosition;

      /// <summary>
      /// Stream that is open while the coroutine reads the file or the response; closeInput
      /// disposes it.
      /// </summary>
      private Stream input;
      private MemoryCacheStream cache;
      /// <summary>
      /// FilePath of the data in cache; play reuses the cache only when this matches the record and
      /// Caching is on.
      /// </summary>
      private string cachePath;

      private IDisposable decoder;
      /// <summary>
      /// Read and seek delegates of the active decoder, which the streaming clip's callbacks use;
      /// release sets them to null.
      /// </summary>
      private Func<float[], int, int, int> decodeRead;
      private Action<int> decodeSeek;
      /// <summary>
      /// Set by the clip callbacks and reported by the next Update, so fail and Stop are never run
      /// from inside a callback.
      /// </summary>
      private string decodeError;

      #endregion


      #region Properties

      public override Record CurrentRecord
      {
         get { return Record; }
         set { Record = value; }
      }

      public override bool isLoop
      {
         get { return Loop; }
         set
         {
            Loop = value;
            // Also set on the source, so a change reaches a clip that is already playing.
            Source.loop = value;
         }
      }

      public override bool isHandleFocus
      {
         get { return HandleFocus; }
         set { HandleFocus = value; }
      }

      public override bool isCaching
      {
         get { return Caching; }
         set { Caching = value; }
      }

      public override int CurrentChunkSize
      {
         get { return ChunkSize; }
         set { ChunkSize = value; }
      }

      public override int CurrentCacheStreamSize
      {
         get { return CacheStreamSize; }
         set { CacheStreamSize = value; }
      }

      public override bool isCaptureDataStream
      {
         get { return CaptureDataStream; }
         set { CaptureDataStream = value; }
      }

      public override bool isForceInternalCodecs
      {
         get { return ForceInternalCodecs; }
         set { ForceInternalCodecs = value; }
      }

      /// <summary>AudioSource of the deck (the one on its GameObject, added if missing).</summary>
      public override AudioSource Source
      {
         get
         {
            if (source == null)
            {
               source = GetComponent<AudioSource>();

               if (source == null)
                  source = gameObject.AddComponent<AudioSource>();
            }

            return source;
         }
         set { source = value; }
      }

      public override float Position
      {
         get
         {
            if (clip == null || clip.samples <= 0)
               return lastPosition;

            if (audioPlaying)
               return Source.isPlaying || paused ? (float)Source.timeSamples / clip.samples : 1f; //a source that stopped by itself is at its end

            return lastPosition;
         }
         // Converts to samples, for example 0.25 with 200000 samples seeks to sample 50000.
         set { SamplePosition = (int)(value * Samples); }
      }

      public override int SamplePosition
      {
         get { return (int)(Position * Samples); }
         set
         {
            // Seeking only works while audio plays, and the value is kept inside the clip, so -5
            // becomes 0.
            if (audioPlaying)
               Source.timeSamples = Mathf.Clamp(value, 0, Samples - 1);
         }
      }

      public override float Elapsed
      {
         // Derived from Position, for example 88200 samples at 44100 Hz gives 2 seconds.
         get { return (float)SamplePosition / SampleRate; }
         set { SamplePosition = (int)(value * SampleRate); }
      }

      public override float Duration => clip != null ? clip.length : 0f;

      public override int Samples => clip != null ? clip.samples : 0;

      public override AudioCodec Codec { get; set; } = AudioCodec.MP3_NLayer;

      public override float BufferProgress { get; set; }

      public override bool isPlayback => playback;

      public override bool isAudioPlaying => audioPlaying;

      public override bool isBuffering => buffering;

      public override bool isPaused
      {
         get { return paused; }
         set
         {
            if (value)
            {
               Pause();
            }
            else
            {
               UnPause();
            }
         }
      }

      public override MemoryCacheStream DataStream { get; set; }

      /// <summary>
      /// Without a clip, Channels reports 2 and SampleRate reports 44100.
      /// </summary>
      public override int Channels => clip != null ? clip.channels : 2;

      public override int SampleRate => clip != null ? clip.frequency : 44100;

      public override float Volume
      {
         get { return Source.volume; }
         set { Source.volume = value; }
      }

      public override float Pitch
      {
         get { return Source.pitch; }
         set { Source.pitch = value; }
      }

      public override float StereoPan
      {
         get { return Source.panStereo; }
         set { Source.panStereo = value; }
      }

      public override bool isMuted
      {
         get { return Source.mute; }
         set { Source.mute = value; }
      }

      #endregion


      #region MonoBehaviour methods

      public void Awake()
      {
         Source.loop = Loop;
      }

      /// <summary>Reports decoding errors, the play time and the end of the audio.</summary>
      public void Update()
      {
         if (decodeError != null)
         {
            string info = decodeError;
            decodeError = null;
            fail(info);
         }
         else if (audioPlaying && !paused)
         {
            if (Source.isPlaying)
            {
               // Only counts frames in which the source really plays; a paused deck adds nothing.
               Context.TotalPlayTime += Time.deltaTime;
               onAudioPlayTimeUpdate(playing, Elapsed);
            }
            else
            {
               // The source stopped by itself, which is what happens at the end of a clip that
               // does not loop.
               Stop();
            }
         }
      }

      public void OnApplicationFocus(bool hasFocus)
      {
         if (HandleFocus)
         {
            // Pausing only when the deck plays unpaused means a pause made by the user is not
            // undone when focus returns, because pausedByFocus stays false.
            if (!hasFocus && audioPlaying && !paused)
            {
               Pause();
               pausedByFocus = true;
            }
            else if (hasFocus && pausedByFocus)
            {
               UnPause();
            }
         }
      }

      public void OnDestroy()
      {
         release();
      }

      #endregion


      #region Implemented methods

      /// <summary>Plays 'Record' (a playing record is stopped first).</summary>
      public override void Play()
      {
         Stop();
         // The increment comes after Stop, so the end events of the old playback still carry the
         // old generation.
         generation++;

         StartCoroutine(play());
      }

      public override void Pause()
      {
         if (audioPlaying && !paused)
         {
            Source.Pause();
            paused = true;
         }
      }

      public override void UnPause()
      {
         if (paused)
         {
            Source.UnPause();
            // Any unpause clears the focus flag, so a later focus gain does not resume the audio a
            // second time.
            paused = pausedByFocus = false;
         }
      }

      /// <summary>Stops the playback: audio end (if the audio played), then playback end.</summary>
      public override void Stop()
      {
         // Both values are taken before any handler runs, because a handler may call Play and
         // change them.
         int gen = generation;
         Record record = playing;

         if (audioPlaying)
         {
            // This reads while audioPlaying is still true, so it gets the source's position before
            // release stops the source.
            lastPosition = Position;
            audioPlaying = false;
            release();

            onAudioEnd(record);
         }

         // A handler above may have started a new playback; that one stays.
         if (playback && gen == generation)
         {
            playback = false;
            release();

            onPlaybackEnd(record);
         }
      }

      public override void Silence()
      {
         Volume = 0f;
      }

      public override void Restart()
      {
         if (audioPlaying)
         {
            // Rewinds a running clip and resumes it if it was paused; with no audio running, the
            // record is played from scratch.
            SamplePosition = 0;
            UnPause();
         }
         else
         {
            Play();
         }
      }

      public override void Mute()
      {
         isMuted = true;
      }

      public override void UnMute()
      {
         isMuted = false;
      }

      #endregion


      #region Private methods

      private IEnumerator play()
      {
         // Local copy, so a change to the Record field during loading does not affect this
         // playback.
         Record record = Record;

         playing = record;
         playback = true;
         lastPosition = 0f;
         BufferProgress = 0f;
         DataStream = null;
         clip = null;

         // Raised before the checks, so every start is matched by an end: fail calls Stop, which
         // raises onPlaybackEnd while playback is true.
         onPlaybackStart(record);

         if (record == null)
         {
            fail("'Record' is null!");
            yield break;
         }

         // A record with its own clip skips loading and buffering events entirely.
         if (record.Clip != null)
         {
            Codec = AudioCodec.UNITY;
            startAudio(record.Clip);
            yield break;
         }

         string url = record.Url;

         if (string.IsNullOrEmpty(url))
         {
            fail("File not found: '" + record.FilePath + "'");
            yield break;
         }

         AudioFormat format = record.Format;
         AudioClip audio = null;

         buffering = true;
         onBufferingStart(record);

         if (ForceInternalCodecs && (format == AudioFormat.MP3 || format == AudioFormat.OGG))
         {
            // The data is read again when caching is off, when nothing is cached yet, or when the
            // cache holds another file.
            if (!Caching || cache == null || cachePath != record.FilePath)
            {
               cache = null;
               cachePath = null;
               long total;

               try
               {
                  if (record.isLocalFile)
                  {
                     input = File.OpenRead(record.FilePath);
                     total = input.Length;
                  }
                  else
                  {
                     ServicePointManager.ServerCertificateValidationCallback = BaseHelper.RemoteCertificateValidationCallback;
                     WebResponse response = WebRequest.Create(url).GetResponse();
                     input = response.GetResponseStream();
                     // ContentLength can be negative when the server does not send it; the check
                     // on total below then suppresses progress until the final 1.
                     total = response.ContentLength;
                  }
               }
               catch (Exception ex)
               {
                  fail("Could not open '" + record.FilePath + "': " + ex.Message);
                  yield break;
               }

               // Reads one chunk per frame.
               MemoryCacheStream data = new MemoryCacheStream(CacheStreamSize);
               // A ChunkSize of zero or less falls back to the default.
               byte[] buffer = new byte[ChunkSize > 0 ? ChunkSize : Config.DEFAULT_CHUNKSIZE];
               int count;

               do
               {
                  try
                  {
                     count = input.Read(buffer, 0, buffer.Length);
                  }
                  catch (Exception ex)
                  {
                     fail("Could not read '" + record.FilePath + "': " + ex.Message);
                     yield break;
                  }

                  if (count > 0)
                  {
                     data.Write(buffer, 0, count);

                     if (total > 0)
                        progress(record, Mathf.Clamp01((float)data.Length / total));

                     // Yields once per chunk that was read; Read returning 0 ends the loop.
                     yield return null;
                  }
               } while (count > 0);

               closeInput();
               cache = data;
               cachePath = record.FilePath;
            }

            try
            {
               audio = createStreamClip(record, format, cache);
            }
            catch (Exception ex)
            {
               fail("Could not decode '" + record.FilePath + "': " + ex.Message);
               yield break;
            }

            // DataStream is the same object as the cache, not a copy.
            if (CaptureDataStream)
               DataStream = cache;
         }
         else
         {
            string error;

            // Formats other than MP3 and OGG, or any format with ForceInternalCodecs off, are
            // loaded and decoded by Unity.
            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(url, audioType(format)))
            {
               UnityWebRequestAsyncOperation operation = www.SendWebRequest();

               while (!operation.isDone)
               {
                  progress(record, operation.progress);
                  yield return null;
               }

               error = www.error;

               if (error == null)
                  audio = DownloadHandlerAudioClip.GetContent(www);
            }

            if (audio == null)
            {
               // A request can succeed yet give no clip, which is reported as "no audio".
               fail("Could not load '" + record.FilePath + "': " + (error ?? "no audio"));
               yield break;
            }

            Codec = AudioCodec.UNITY;
         }

         progress(record, 1f);
         buffering = false;
         onBufferingEnd(record);

         startAudio(audio);
      }

      private void startAudio(AudioClip audio)
      {
         clip = audio;

         Source.clip = audio;
         Source.loop = Loop;
         Source.Play();

         audioPlaying = true;
         // Counts every clip that starts, including restarts through Play.
         Context.TotalRecordsPlayed++;

         onAudioStart(playing);
      }

      /// <summary>Creates a streaming clip that decodes the data while it plays (each decoder reads the data with its own position).</summary>
      private AudioClip createStreamClip(Record record, AudioFormat format, MemoryCacheStream data)
      {
         int channels;
         int rate;
         long frames;

         if (format == AudioFormat.OGG)
         {
            VorbisReader vorbis = new VorbisReader(new MemoryCacheStream(data), false);
            decoder = vorbis;
            channels = vorbis.Channels;
            rate = vorbis.SampleRate;
            frames = vorbis.TotalSamples;
            decodeRead = vorbis.ReadSamples;
            decodeSeek = pos => vorbis.SeekTo(pos);
            Codec = AudioCodec.OGG_NVorbis;
         }
         else if (BaseHelper.isWindowsBasedPlatform && Constants.DEFAULT_CODEC_MP3_WINDOWS == AudioCodec.MP3_NAudio)
         {
            Mp3FileReaderBase mp3 = new Mp3FileReaderBase(new MemoryCacheStream(data), wf => new AcmMp3FrameDecompressor(wf));
            decoder = mp3;
            channels = mp3.WaveFormat.Channels;
            rate = mp3.WaveFormat.SampleRate;
            // Length is in bytes, so dividing by BlockAlign gives frames, and the seek below
            // multiplies back into bytes.
            frames = mp3.Length / mp3.WaveFormat.BlockAlign;
            decodeRead = mp3.ToSampleProvider().Read;
            decodeSeek = pos => mp3.Position = (long)pos * mp3.WaveFormat.BlockAlign;
            Codec = AudioCodec.MP3_NAudio;
         }
         else
         {
            MpegFile mpeg = new MpegFile(new MemoryCacheStream(data));
            long decoded = 0;
            decoder = mpeg;
            channels = mpeg.Channels;
            rate = mpeg.SampleRate;
            // Length is treated as bytes of float samples: for example 8,000,000 bytes with 2
            // channels gives 8,000,000 / 8 = 1,000,000 frames.
            frames = mpeg.Length / (channels * sizeof(float));
            decodeRead = (buffer, offset, count) =>
            {
               int read = mpeg.ReadSamples(buffer, offset, count);
               // Tracks the position in frames, because seeking below depends on it.
               decoded += read / channels;
               return read;
            };
            decodeSeek = pos =>
            {
               // NLayer's own seeking loses the bit reservoir of the frames before the position: the data is decoded up to it instead.
               if (pos < decoded)
               {
                  mpeg.Dispose();
                  // mpeg is a captured local, so reassigning it also makes decodeRead read from
                  // the new decoder; the decoder field is updated so release disposes this one.
                  decoder = mpeg = new MpegFile(new MemoryCacheStream(data));
                  decoded = 0;
               }

               float[] skip = new float[4096 * channels];

               // Reads forward in steps of at most 4096 frames: with pos 10000, 2 channels and
               // decoded 0, it reads 8192, 8192 and then 3616 floats to reach 10000.
               while (decoded < pos && decodeRead(skip, 0, (int)Math.Min(skip.Length, (pos - decoded) * channels)) > 0)
               {
               }
            };
            Codec = AudioCodec.MP3_NLayer;
         }

         // A stream clip, which pulls samples through onPcmRead and seeks through
         // onPcmSetPosition; the name falls back to FilePath.
         return AudioClip.Create(record.Name ?? record.FilePath, (int)frames, channels, rate, true, onPcmRead, onPcmSetPosition);
      }

      private void onPcmRead(float[] data)
      {
         int read = 0;

         try
         {
            int count = 1;

            // A decoder can return fewer samples than asked for, so reading repeats until the
            // buffer is full or a read returns 0.
            while (decodeRead != null && read < data.Length && count > 0)
            {
               count = decodeRead(data, read, data.Length - read);
               read += count;
            }
         }
         catch (Exception ex)
         {
            // Decoding stops after the first exception, and the next Update reports the error.
            decodeRead = null;
            decodeError = "Could not decode '" + playing?.FilePath + "': " + ex.Message;
         }

         // The unfilled rest of the buffer is set to zero, which is silence at the end of the
         // data, after an error or once the reader is gone.
         Array.Clear(data, read, data.Length - read);
      }

      private void onPcmSetPosition(int position)
      {
         try
         {
            decodeSeek?.Invoke(position);
         }
         catch (Exception ex)
         {
            // A failed seek disables further seeking, and the next Update reports it.
            decodeSeek = null;
            decodeError = "Could not seek in '" + playing?.FilePath + "': " + ex.Message;
         }
      }

      private void progress(Record record, float value)
      {
         BufferProgress = value;
         onBufferingProgressUpdate(record, value);
      }

      /// <summary>Ends the playback and reports the error.</summary>
      private void fail(string info)
      {
         Record record = playing;

         // The record is taken before Stop so the error names the playback that failed, even if a
         // handler starts another.
         Stop();

         onErrorInfo(record, info);
      }

      private void closeInput()
      {
         if (input != null)
         {
            input.Dispose();
            input = null;
         }
      }

      /// <summary>Stops reading, decoding and the source.</summary>
      private void release()
      {
         // This also ends a running play coroutine, so a Stop during buffering halts the reading.
         StopAllCoroutines();
         closeInput();

         buffering = false;
         paused = pausedByFocus = false;

         if (source != null)
            source.Stop();

         decodeRead = null;
         decodeSeek = null;

         if (decoder != null)
         {
            decoder.Dispose();
            decoder = null;
         }

         // With Caching on, the read data survives release, so playing the same file again skips
         // reading.
         if (!Caching)
         {
            cache = null;
            cachePath = null;
         }
      }

      private static AudioType audioType(AudioFormat format)
      {
         switch (format)
         {
            case AudioFormat.MP3:
               return AudioType.MPEG;
            case AudioFormat.OGG:
               return AudioType.OGGVORBIS;
            case AudioFormat.WAV:
               return AudioType.WAV;
            case AudioFormat.AIFF:
               return AudioType.AIFF;
            default:
               return AudioType.UNKNOWN;
         }
      }

      #endregion
   }
}
