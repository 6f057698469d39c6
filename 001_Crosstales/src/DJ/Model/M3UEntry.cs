/*
 * Plain data holder for one playlist entry: where the file is, its title and its length. The
 * playlist parser fills it, and a Record is built from it.
 */
using System.Text;
using Crosstales.Common.Util;

namespace Crosstales.DJ.Model
{
   /// <summary>M3U-entry.</summary>
   [System.Serializable]
   public class M3UEntry
   {
      #region Variables

      /// <summary>M3U-entry file path.</summary>
      public string FilePath;

      /// <summary>M3U-entry title.</summary>
      public string Title;

      /// <summary>M3U-entry length in milliseconds.</summary>
      public int Length;

      #endregion


      #region Overridden methods

      /// <summary>
      /// The result is the class name followed by quoted field values between the shared start,
      /// delimiter and end markers. A null FilePath or Title adds nothing between its quotes,
      /// because StringBuilder skips null strings.
      /// </summary>
      public override string ToString()
      {
         StringBuilder sb = new StringBuilder();

         sb.Append(GetType().Name);
         sb.Append(BaseConstants.TEXT_TOSTRING_START);

         sb.Append("FilePath='");
         sb.Append(FilePath);
         sb.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         sb.Append("Title='");
         sb.Append(Title);
         sb.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);

         sb.Append("Length='");
         sb.Append(Length);
         sb.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);

         sb.Append(BaseConstants.TEXT_TOSTRING_END);

         return sb.ToString();
      }

      #endregion
   }
}
