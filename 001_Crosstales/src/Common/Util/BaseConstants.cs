namespace Crosstales.Common.Util
{
   /// <summary>Base for collected constants of very general utility for the assets.</summary>
   public abstract class BaseConstants
   {
      #region Changable variables

      /// <summary>Development debug logging for the asset.</summary>
      public static bool DEV_DEBUG = false;

      #endregion


      #region Constant variables

      /// <summary>ToString(): text after the type name.</summary>
      public const string TEXT_TOSTRING_START = " {";

      /// <summary>ToString(): text between two values (closes the quote of the value before).</summary>
      public const string TEXT_TOSTRING_DELIMITER = "', ";

      /// <summary>ToString(): text after the last value (closes its quote).</summary>
      public const string TEXT_TOSTRING_DELIMITER_END = "'";

      /// <summary>ToString(): text at the end.</summary>
      public const string TEXT_TOSTRING_END = "}";

      #endregion
   }
}
