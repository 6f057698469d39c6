using System.Text;
using Crosstales.Common.Util;
using Crosstales.DJ.Model.Enum;
using UnityEngine;

namespace Crosstales.DJ.Model
{
   /// <summary>Looping points inside an audio record (file streaming only).</summary>
   [System.Serializable]
   public class LoopPoint
   {
      #region Variables

      /// <summary>Mode for the loop (default: SECONDS).</summary>
      [Tooltip("Mode for the loop (default: SECONDS).")]
      public PointMode Mode;

      /// <summary>The start position of the loop in seconds.</summary>
      [Header("Seconds")]
      [Tooltip("The start position of the loop in seconds.")]
      public float StartTimePosition = 1f;

      /// <summary>The end position of the loop in seconds.</summary>
      [Tooltip("The end position of the loop in seconds.")]
      public float EndTimePosition = 2f;

      /// <summary>The start position of the loop in percent.</summary>
      [Header("Percent")]
      [Tooltip("The start position of the loop in percent.")]
      [Range(0f, 0.999f)]
      public float StartPosition = 0.1f;

      /// <summary>The end position of the loop in percent.</summary>
      [Tooltip("The end position of the loop in percent.")]
      [Range(0.001f, 1f)]
      public float EndPosition = 0.2f;

      /// <summary>The start position of the loop in samples.</summary>
      [Header("Samples")]
      [Tooltip("The start position of the loop in samples.")]
      public int StartSamplePosition = 10000;

      /// <summary>The end position of the loop in samples.</summary>
      [Tooltip("The end position of the loop in samples.")]
      public int EndSamplePosition = 200000;

      #endregion


      #region Overridden methods

      /// <summary>
      /// Writes all six positions regardless of Mode, so seconds, percent and sample values appear
      /// together even though only one set applies.
      /// </summary>
      public override string ToString()
      {
         StringBuilder sb = new StringBuilder();

         sb.Append(GetType().Name);
         sb.Append(BaseConstants.TEXT_TOSTRING_START);

         sb.Append("Mode='");
         sb.Append(Mode);
         sb.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         sb.Append("StartTimePosition='");
         sb.Append(StartTimePosition);
         sb.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         sb.Append("EndTimePosition='");
         sb.Append(EndTimePosition);
         sb.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         // The inspector limits start percent to at most 0.999 and end percent to at least 0.001,
         // which keeps a percent loop from collapsing to zero length at either end.
         sb.Append("StartPosition='");
         sb.Append(StartPosition);
         sb.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         sb.Append("EndPosition='");
         sb.Append(EndPosition);
         sb.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         sb.Append("StartSamplePosition='");
         sb.Append(StartSamplePosition);
         sb.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         sb.Append("EndSamplePosition='");
         sb.Append(EndSamplePosition);
         // The final field takes the closing delimiter; any field appended later has to switch
         // this line back to the plain separator.
         sb.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);

         sb.Append(BaseConstants.TEXT_TOSTRING_END);

         return sb.ToString();
      }

      #endregion
   }
}
