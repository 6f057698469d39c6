namespace Crosstales.DJ.Model.Enum
{
   /// <summary>Format of a playlist.</summary>
   public enum PlayListFormat
   {
      M3U,
      PLS
   }
}
