namespace Crosstales.DJ.Model.Enum
{
   /// <summary>Codec that decodes a record.</summary>
   public enum AudioCodec
   {
      /// <summary>MP3 with NLayer (internal codec).</summary>
      MP3_NLayer,
      /// <summary>MP3 with NAudio (Windows only).</summary>
      MP3_NAudio,
      /// <summary>OGG with NVorbis (internal codec).</summary>
      OGG_NVorbis,
      /// <summary>The engine's own loader.</summary>
      UNITY
   }
}
