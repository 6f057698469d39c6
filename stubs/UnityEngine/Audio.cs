// Stands in for the engine's audio (UnityEngine.AudioClip, AudioSource, AudioType, AudioDataLoadState).
// There is no sound device: a playing AudioSource only advances its position each frame, by
// deltaTime * frequency * pitch frames, and pulls those frames through a streaming clip's reader callback.
using System;

namespace UnityEngine
{
   public enum AudioType { UNKNOWN = 0, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

   public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

   public sealed class AudioClip : Object
   {
      public delegate void PCMReaderCallback(float[] data);
      public delegate void PCMSetPositionCallback(int position);

      private float[] data; // interleaved samples; null for a streaming clip
      private volatile AudioDataLoadState state;
      internal bool stream;
      internal PCMReaderCallback reader;
      internal PCMSetPositionCallback setPosition;

      /// <summary>A clip whose data arrives later (a download): loadState is Loading until Fill or Fail.</summary>
      internal AudioClip(string name)
      {
         this.name = name;
         state = AudioDataLoadState.Loading;
      }

      public int samples { get; private set; }
      public int channels { get; private set; }
      public int frequency { get; private set; }
      public float length => frequency > 0 ? (float)samples / frequency : 0f;
      public AudioDataLoadState loadState => state;

      public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
         Create(name, lengthSamples, channels, frequency, stream, null, null);

      public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback) =>
         Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);

      public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream,
         PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
      {
         if (name == null) throw new NullReferenceException();
         if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
         if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
         if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");

         var clip = new AudioClip(name) { reader = pcmreadercallback, setPosition = pcmsetpositioncallback };
         if (stream)
         {
            clip.stream = true;
            clip.Fill(null, lengthSamples, channels, frequency);
         }
         else
         {
            // A non-streaming clip calls its reader once, at creation, for all its data.
            var pcm = new float[(long)lengthSamples * channels];
            pcmreadercallback?.Invoke(pcm);
            clip.Fill(pcm, lengthSamples, channels, frequency);
         }
         return clip;
      }

      internal void Fill(float[] pcm, int frames, int channels, int frequency)
      {
         data = pcm;
         samples = frames;
         this.channels = channels;
         this.frequency = frequency;
         state = AudioDataLoadState.Loaded;
      }

      internal void Fail() => state = AudioDataLoadState.Failed;

      /// <summary>Writes samples from offsetSamples (in frames) on, wrapping around at the clip's end.</summary>
      public bool SetData(float[] buffer, int offsetSamples)
      {
         if (data == null || buffer == null || offsetSamples < 0 || offsetSamples >= samples)
         {
            Debug.LogError("AudioClip.SetData failed on '" + name + "' (" + (data == null ? "streamed or not loaded" : "bad offset") + ")");
            return false;
         }
         long pos = (long)offsetSamples * channels;
         for (int i = 0; i < buffer.Length; i++, pos++)
         {
            if (pos >= data.Length) pos = 0;
            data[pos] = buffer[i];
         }
         return true;
      }
   }

   public sealed class AudioSource : Behaviour
   {
      private AudioClip source;
      private bool playing, paused;
      private long position; // in frames
      private double pending; // fraction of a frame not yet played
      private float vol = 1f, pit = 1f, pan;

      public bool loop { get; set; }
      public bool mute { get; set; }
      public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
      public float pitch { get => pit; set => pit = Mathf.Clamp(value, -3f, 3f); }
      public float panStereo { get => pan; set => pan = Mathf.Clamp(value, -1f, 1f); }
      public bool isPlaying => playing;

      /// <summary>Assigning another clip stops the playback.</summary>
      public AudioClip clip
      {
         get => source;
         set
         {
            if (source == value) return;
            playing = paused = false;
            position = 0;
            pending = 0;
            source = value;
         }
      }

      public int timeSamples { get => (int)position; set => seek(value); }

      /// <summary>Resumes a paused source, restarts a playing one, starts a stopped one at its position.</summary>
      public void Play()
      {
         if (source == null) return;
         if (paused)
         {
            UnPause();
            return;
         }
         if (playing) position = 0;
         playing = true;
         pending = 0;
         if (source.stream) source.setPosition?.Invoke((int)position);
      }

      public void Stop()
      {
         playing = paused = false;
         position = 0;
         pending = 0;
      }

      public void Pause()
      {
         if (!playing) return;
         playing = false;
         paused = true;
      }

      public void UnPause()
      {
         if (!paused) return;
         paused = false;
         playing = true;
      }

      private void seek(long frame)
      {
         if (source == null) return;
         position = Math.Clamp(frame, 0, Math.Max(0, source.samples - 1));
         pending = 0;
         if (source.stream) source.setPosition?.Invoke((int)position);
      }

      internal override void EngineFrame(float deltaTime)
      {
         base.EngineFrame(deltaTime);
         AudioClip c = source;
         if (!playing || c == null || c.loadState != AudioDataLoadState.Loaded || pit <= 0f) return;

         // Through decimal, a float is the value it was written as: 0.02f * 44100 gives 882 frames, not 881.99.
         pending += (double)(decimal)deltaTime * c.frequency * (double)(decimal)pit;
         long frames = (long)(pending + 1e-9);
         pending -= frames;
         while (frames > 0)
         {
            long take = Math.Min(frames, c.samples - position);
            if (take > 0 && c.stream) c.reader?.Invoke(new float[take * c.channels]);
            if (!playing || source != c) return; // the reader stopped or replaced the playback
            position += take;
            frames -= take;
            if (position >= c.samples)
            {
               position = 0;
               if (!loop)
               {
                  playing = false;
                  pending = 0;
                  return;
               }
               if (c.stream) c.setPosition?.Invoke(0);
            }
         }
      }
   }
}
