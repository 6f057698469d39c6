using System;
using System.Globalization;

namespace Crosstales.Common.Util
{
   /// <summary>Various extension methods.</summary>
   public static class ExtensionMethods
   {
      /// <summary>Extension method for strings. Converts a string to title case (first letter of each word uppercase).</summary>
      /// <param name="str">String-instance.</param>
      /// <returns>Converted string in title case.</returns>
      public static string CTToTitleCase(this string str)
      {
         if (str == null)
            throw new ArgumentNullException(nameof(str));

         return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(str);
      }

      /// <summary>Extension method for strings. Equals ignoring the case by default.</summary>
      /// <param name="str">String-instance.</param>
      /// <param name="toCheck">String to check.</param>
      /// <param name="comp">StringComparison-method (default: StringComparison.OrdinalIgnoreCase, optional)</param>
      /// <returns>True if the strings are equal.</returns>
      public static bool CTEquals(this string str, string toCheck, StringComparison comp = StringComparison.OrdinalIgnoreCase)
      {
         if (str == null)
            throw new ArgumentNullException(nameof(str));

         return str.Equals(toCheck, comp);
      }

      /// <summary>Extension method for strings. Contains ignoring the case by default.</summary>
      /// <param name="str">String-instance.</param>
      /// <param name="toCheck">String to check.</param>
      /// <param name="comp">StringComparison-method (default: StringComparison.OrdinalIgnoreCase, optional)</param>
      /// <returns>True if the string contains the given string.</returns>
      public static bool CTContains(this string str, string toCheck, StringComparison comp = StringComparison.OrdinalIgnoreCase)
      {
         if (str == null)
            throw new ArgumentNullException(nameof(str));

         return str.IndexOf(toCheck, comp) >= 0;
      }

      /// <summary>Extension method for strings. Validates a file path: trimmed, with the platform's separators.</summary>
      /// <param name="path">File path to validate.</param>
      /// <returns>Valid file path; a URL is only trimmed.</returns>
      public static string ValidateFile(this string path)
      {
         if (string.IsNullOrEmpty(path))
            return path;

         string result = path.Trim();

         return BaseHelper.isValidURL(result) ? result : result.Replace('\\', System.IO.Path.DirectorySeparatorChar).Replace('/', System.IO.Path.DirectorySeparatorChar);
      }
   }
}
