// Stands in for the runtime audio clip loader library (RuntimeAudioClipLoader): reads the header of an
// MP3 (NLayer), Ogg Vorbis (NVorbis) or PCM WAV stream at construction, so AudioClip has its length at
// once; StartLoading decodes all the data into the clip and then raises OnLoadingDone, or OnLoadingFailed
// with the exception (also for a stream the chosen decoder could not open; AudioClip is null then).
using System;
using System.IO;
using UnityEngine;

namespace RuntimeAudioClipLoader
{
   public enum SelectDecoder { MP3, Ogg, WAV }

   public enum PreferredDecoder { PreferManaged }

   public enum LoadMethod { StreamInUnityThread }

   public class AudioLoaderConfig
   {
      public Stream DataStream;
      public SelectDecoder AudioFormat;
      public PreferredDecoder PreferredDecoder;
      public LoadMethod LoadMethod;
      public string UnityAudioClipName;
   }

   public class AudioLoader
   {
      private readonly PcmDecoder decoder;
      private readonly Exception openError;

      public event Action OnLoadingDone;
      public event Action OnLoadingAborted;
      public event Action<Exception> OnLoadingFailed;

      public AudioLoader(AudioLoaderConfig config)
      {
         try
         {
            AudioType type = config.AudioFormat == SelectDecoder.MP3 ? AudioType.MPEG : config.AudioFormat == SelectDecoder.Ogg ? AudioType.OGGVORBIS : AudioType.WAV;
            decoder = PcmDecoder.Open(config.DataStream, type, false);
            AudioClip = AudioClip.Create(config.UnityAudioClipName ?? string.Empty, (int)decoder.Frames, decoder.Channels, decoder.Frequency, false);
         }
         catch (Exception ex)
         {
            openError = ex;
            decoder?.Dispose();
         }
      }

      public AudioClip AudioClip { get; }

      public void StartLoading()
      {
         Exception failure = openError;
         if (failure == null)
         {
            try
            {
               float[] pcm = decoder.ReadAll();
               Array.Resize(ref pcm, AudioClip.samples * AudioClip.channels);
               AudioClip.SetData(pcm, 0);
            }
            catch (Exception ex)
            {
               failure = ex;
            }
            finally
            {
               decoder.Dispose();
            }
         }
         if (failure != null) OnLoadingFailed?.Invoke(failure);
         else OnLoadingDone?.Invoke();
      }
   }
}
