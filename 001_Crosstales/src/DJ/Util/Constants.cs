using Crosstales.DJ.Model.Enum;

namespace Crosstales.DJ.Util
{
   /// <summary>Collected constants of very general utility for the asset.</summary>
   public class Constants : Crosstales.Common.Util.BaseConstants
   {
      #region Constant variables

      /// <summary>Minimal time between two accepted Play calls (in seconds); shorter than INVOKE_DELAY, so that endless play may skip on from a record that fails as soon as it starts.</summary>
      public const float PLAY_CALL_SPEED = 0.05f;

      /// <summary>Delay of calls started through Invoke (in seconds).</summary>
      public const float INVOKE_DELAY = 0.1f;

      /// <summary>Text for a stopped player.</summary>
      public const string TEXT_STOPPED = "Stopped";

      /// <summary>Text for a buffering player (the progress follows).</summary>
      public const string TEXT_BUFFER = "Buffering: ";

      #endregion


      #region Changable variables

      /// <summary>Codec for MP3 files on Windows (default: MP3_NLayer).</summary>
      public static AudioCodec DEFAULT_CODEC_MP3_WINDOWS = AudioCodec.MP3_NLayer;

      #endregion
   }
}
