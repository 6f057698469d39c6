namespace Crosstales.DJ.Model.Enum
{
   /// <summary>Mode of a loop or event point.</summary>
   public enum PointMode
   {
      SECONDS,
      PERCENT,
      SAMPLES
   }
}
