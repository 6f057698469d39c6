// Stands in for the engine's audio codecs (used by the web requests and the runtime clip loader):
// WAV (PCM 8/16/24/32 bit, float), MPEG (NLayer) and Ogg Vorbis (NVorbis) to interleaved float samples.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
   internal sealed class PcmDecoder : IDisposable
   {
      public int Channels, Frequency;
      public long Frames; // as the header tells
      private Func<float[], int, int, int> read;
      private IDisposable owner;

      /// <summary>Opens the stream as the given type; with sniff, a recognised file signature wins (as the engine's codec scan).</summary>
      public static PcmDecoder Open(Stream s, AudioType type, bool sniff)
      {
         if (sniff && s.CanSeek)
         {
            var head = new byte[4];
            int n = s.Read(head, 0, 4);
            s.Seek(-n, SeekOrigin.Current);
            string magic = Encoding.ASCII.GetString(head, 0, n);
            if (magic == "RIFF") type = AudioType.WAV;
            else if (magic == "OggS") type = AudioType.OGGVORBIS;
            else if (magic == "FORM") type = AudioType.AIFF;
            else if (magic.StartsWith("ID3") || (n > 1 && head[0] == 0xFF && (head[1] & 0xE0) == 0xE0)) type = AudioType.MPEG;
         }
         switch (type)
         {
            case AudioType.MPEG:
               var mp3 = new NLayer.MpegFile(s);
               return new PcmDecoder { Channels = mp3.Channels, Frequency = mp3.SampleRate, Frames = mp3.Length / (sizeof(float) * mp3.Channels), read = mp3.ReadSamples, owner = mp3 };
            case AudioType.OGGVORBIS:
               var ogg = new NVorbis.VorbisReader(s, false);
               return new PcmDecoder { Channels = ogg.Channels, Frequency = ogg.SampleRate, Frames = ogg.TotalSamples, read = ogg.ReadSamples, owner = ogg };
            case AudioType.WAV:
               return openWav(s);
            // AIFF reaches this throw even when the signature check above recognised it, so an
            // AIFF file fails to decode here, whereas the engine decodes AIFF audio.
            default:
               throw new NotSupportedException("Unsupported audio type: " + type);
         }
      }

      /// <summary>Decodes everything that is left; no samples at all is an error.</summary>
      public float[] ReadAll()
      {
         var all = new List<float>((int)Math.Min(Frames * Channels, 1 << 24));
         var buffer = new float[4096 * Channels];
         int n;
         while ((n = read(buffer, 0, buffer.Length)) > 0)
            all.AddRange(new ArraySegment<float>(buffer, 0, n));
         if (all.Count < Channels) throw new InvalidDataException("No audio data could be decoded");
         return all.ToArray();
      }

      public void Dispose() => owner?.Dispose();

      /// <summary>Decodes a whole file into the clip (Loaded), or marks it Failed; returns the error or null.</summary>
      public static string DecodeInto(AudioClip clip, byte[] bytes, AudioType type)
      {
         try
         {
            using (var decoder = Open(new MemoryStream(bytes), type, true))
            {
               float[] pcm = decoder.ReadAll();
               clip.Fill(pcm, pcm.Length / decoder.Channels, decoder.Channels, decoder.Frequency);
               return null;
            }
         }
         catch (Exception ex)
         {
            clip.Fail();
            return "Error decoding audio data: " + ex.Message;
         }
      }

      private static PcmDecoder openWav(Stream s)
      {
         var r = new BinaryReader(s);
         if (ascii(r) != "RIFF") throw new InvalidDataException("Not a RIFF file");
         r.ReadUInt32();
         if (ascii(r) != "WAVE") throw new InvalidDataException("Not a WAVE file");
         int format = 0, channels = 0, rate = 0, bits = 0;
         long size;
         while (true)
         {
            string id = ascii(r);
            size = r.ReadUInt32();
            if (id == "data") break;
            long rest = size + (size & 1);
            if (id == "fmt ")
            {
               format = r.ReadUInt16();
               channels = r.ReadUInt16();
               rate = r.ReadInt32();
               r.ReadInt32();
               r.ReadUInt16();
               bits = r.ReadUInt16();
               rest -= 16;
               if (format == 0xFFFE && size >= 26) // WAVE_FORMAT_EXTENSIBLE: the sub-format's tag
               {
                  r.ReadBytes(8);
                  format = r.ReadUInt16();
                  rest -= 10;
               }
            }
            r.ReadBytes((int)rest);
         }
         int bytesPer = bits / 8;
         if (!(format == 1 && bytesPer >= 1 && bytesPer <= 4 || format == 3 && (bits == 32 || bits == 64)) || channels <= 0 || rate <= 0)
            throw new NotSupportedException("Unsupported WAV format " + format + " with " + bits + " bits");
         if (s.CanSeek) size = Math.Min(size, s.Length - s.Position);
         long left = size / bytesPer / channels * channels; // samples

         int readSamples(float[] buffer, int offset, int count)
         {
            int n = (int)Math.Min(count, left);
            byte[] raw = r.ReadBytes(n * bytesPer);
            n = raw.Length / bytesPer;
            for (int i = 0; i < n; i++)
            {
               int p = i * bytesPer;
               buffer[offset + i] =
                  format == 3 ? (bits == 32 ? BitConverter.ToSingle(raw, p) : (float)BitConverter.ToDouble(raw, p)) :
                  bytesPer == 1 ? (raw[p] - 128) / 128f :
                  bytesPer == 2 ? BitConverter.ToInt16(raw, p) / 32768f :
                  bytesPer == 3 ? ((raw[p] | raw[p + 1] << 8 | raw[p + 2] << 16) << 8 >> 8) / 8388608f :
                  BitConverter.ToInt32(raw, p) / 2147483648f;
            }
            left -= n;
            return n;
         }

         return new PcmDecoder { Channels = channels, Frequency = rate, Frames = left / channels, read = readSamples };
      }

      private static string ascii(BinaryReader r) => Encoding.ASCII.GetString(r.ReadBytes(4));
   }
}
