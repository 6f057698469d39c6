namespace Crosstales.DJ.Provider
{
   /// <summary>Interface for record providers that keep their records in a database file.</summary>
   public interface IRecordProviderDB : IRecordProvider
   {
      #region Properties

      /// <summary>Does the DB-file exist?</summary>
      bool hasDBFile { get; }

      /// <summary>Absolute path to the DB-file.</summary>
      string DBFilePath { get; }

      #endregion


      #region Methods

      /// <summary>Save the current database.</summary>
      /// <param name="filePath">Absolute path to the DB-file (optional).</param>
      void SaveDB(string filePath = "");

      /// <summary>Load the current database.</summary>
      /// <param name="filePath">Absolute path to the DB-file (optional).</param>
      void LoadDB(string filePath = "");

      /// <summary>Deletes the current database-file.</summary>
      void DeleteDB();

      #endregion
   }
}
