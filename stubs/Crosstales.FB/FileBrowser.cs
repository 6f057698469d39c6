// Stands in for the native file dialogs (Crosstales.FB.FileBrowser): a console dialog that prints the
// title, the start folder and the filters and reads the chosen path from standard input. An empty line
// or the end of the input means nothing was chosen: the empty string.
using System;

namespace Crosstales.FB
{
   public struct ExtensionFilter
   {
      public string Name;
      public string[] Extensions;

      public ExtensionFilter(string filterName, params string[] filterExtensions)
      {
         Name = filterName;
         Extensions = filterExtensions;
      }
   }

   public static class FileBrowser
   {
      public static string OpenSingleFolder(string title, string directory) => ask(title, directory, "folder", null);

      public static string OpenSingleFile(string title, string directory, params ExtensionFilter[] extensions) =>
         ask(title, directory, "file", extensions);

      private static string ask(string title, string directory, string what, ExtensionFilter[] extensions)
      {
         Console.WriteLine("[" + title + "] in '" + directory + "'");
         foreach (ExtensionFilter filter in extensions ?? Array.Empty<ExtensionFilter>())
            Console.WriteLine("  " + filter.Name + " (*." + string.Join(", *.", filter.Extensions ?? Array.Empty<string>()) + ")");
         Console.Write("Enter a " + what + " path (empty: cancel): ");
         string line = Console.In.ReadLine();
         return string.IsNullOrWhiteSpace(line) ? string.Empty : line.Trim();
      }
   }
}
