using System.Text;
using Crosstales.Common.Util;
using Crosstales.DJ.Model.Enum;
using UnityEngine;

namespace Crosstales.DJ.Model
{
   /// <summary>Event position inside an audio record (file streaming only).</summary>
   [System.Serializable]
   public class EventPoint
   {
      #region Variables

      /// <summary>Mode for the loop (default: SECONDS).</summary>
      [Tooltip("Mode for the loop (default: SECONDS).")]
      public PointMode Mode;

      /// <summary>The position of the event in seconds.</summary>
      [Header("Seconds")]
      [Tooltip("The position of the event in seconds.")]
      public float EventTimePosition = 5f;

      /// <summary>The position of the event in percent.</summary>
      [Header("Percent")]
      [Tooltip("The position of the event in percent.")]
      [Range(0f, 1f)]
      public float EventPosition = 0.1f;

      /// <summary>The position of the event in samples.</summary>
      [Header("Samples")]
      [Tooltip("The position of the event in samples.")]
      public int EventSamplePosition = 100000;

      #endregion


      #region Overridden methods

      /// <summary>
      /// Lists every field, including all three position variants, whichever Mode is selected, so
      /// the output shows values that the current mode ignores.
      /// </summary>
      public override string ToString()
      {
         StringBuilder sb = new StringBuilder();

         sb.Append(GetType().Name);
         sb.Append(BaseConstants.TEXT_TOSTRING_START);

         sb.Append("Mode='");
         sb.Append(Mode);
         sb.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         sb.Append("EventTimePosition='");
         sb.Append(EventTimePosition);
         sb.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         sb.Append("EventPosition='");
         sb.Append(EventPosition);
         sb.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         sb.Append("EventSamplePosition='");
         sb.Append(EventSamplePosition);
         // The last field uses the closing delimiter rather than the separator, so new fields must
         // go before this one or the end marker moves.
         sb.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);

         sb.Append(BaseConstants.TEXT_TOSTRING_END);

         return sb.ToString();
      }

      #endregion
   }
}
