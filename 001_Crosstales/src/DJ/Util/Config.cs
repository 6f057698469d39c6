namespace Crosstales.DJ.Util
{
   /// <summary>Configuration for the asset.</summary>
   public static class Config
   {
      #region Changable variables

      /// <summary>Enable or disable debug logging for the asset.</summary>
      public static bool DEBUG = false;

      /// <summary>Default size of a chunk that the deck reads (decodes) at once, in bytes.</summary>
      public static int DEFAULT_CHUNKSIZE = 32 * 1024;

      /// <summary>Default size of the cache stream that holds the data of a record, in bytes.</summary>
      public static int DEFAULT_CACHESTREAMSIZE = 256 * 1024;

      #endregion
   }
}
