// Stands in for the engine's older web download (UnityEngine.WWW): starts at construction, is a yield
// instruction that waits until done; bytes is empty on a network error; GetAudioClip gives a clip at once
// that is Loading until the download ends, then Loaded (decoded) or Failed.
using System;
using UnityEngine.Networking;

namespace UnityEngine
{
   public class WWW : CustomYieldInstruction, IDisposable
   {
      private readonly object sync = new object();
      private volatile bool done;
      private WebResult result;
      private AudioClip clip;
      private AudioType clipType;

      public WWW(string url)
      {
         WebFetch.Run(url, 0, r =>
         {
            lock (sync)
            {
               result = r;
               if (clip != null) decode();
               done = true;
            }
         });
      }

      public bool isDone => done;
      public override bool keepWaiting => !done;
      public byte[] bytes => done && !result.NetworkError ? result.Bytes : Array.Empty<byte>();

      public AudioClip GetAudioClip(bool threeD, bool stream = false, AudioType audioType = AudioType.UNKNOWN)
      {
         lock (sync)
         {
            if (clip == null)
            {
               clip = new AudioClip(string.Empty);
               clipType = audioType;
               if (result != null) decode();
            }
            return clip;
         }
      }

      private void decode()
      {
         if (result.Error != null) clip.Fail();
         else PcmDecoder.DecodeInto(clip, result.Bytes, clipType);
      }

      public void Dispose() { }
   }
}
