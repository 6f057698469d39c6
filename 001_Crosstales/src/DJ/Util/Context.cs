namespace Crosstales.DJ.Util
{
   /// <summary>Context for the asset: counters over all decks.</summary>
   public static class Context
   {
      #region Changable variables

      /// <summary>Number of records played (counted by the deck).</summary>
      public static int TotalRecordsPlayed;

      /// <summary>Total play time of all records (in seconds, counted by the deck).</summary>
      public static float TotalPlayTime;

      #endregion
   }
}
