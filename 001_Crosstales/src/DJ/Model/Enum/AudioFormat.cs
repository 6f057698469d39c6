namespace Crosstales.DJ.Model.Enum
{
   /// <summary>Audio format of a record.</summary>
   public enum AudioFormat
   {
      /// <summary>Not determined (default).</summary>
      NONE = 0,
      /// <summary>Not determined, same as NONE.</summary>
      UNKNOWN = NONE,
      MP3,
      OGG,
      WAV,
      AIFF,
      XM,
      MOD,
      IT,
      S3M
   }
}
