using System.Collections.Generic;
using Crosstales.DJ.Model;

namespace Crosstales.DJ.Provider
{
   /// <summary>Interface for all record providers.</summary>
   public interface IRecordProvider
   {
      #region Events

      /// <summary>Triggered when the records have changed (loaded).</summary>
      event RecordsChange OnRecordsChange;

      /// <summary>Triggered when the provider has an error.</summary>
      event ErrorProvider OnErrorProvider;

      #endregion


      #region Properties

      /// <summary>Load the tag of every Record.</summary>
      bool isLoadTag { get; set; }

      /// <summary>Read the file size of every Record.</summary>
      bool isReadFileSize { get; set; }

      /// <summary>Auto-update the record list.</summary>
      bool isAutoUpdate { get; set; }

      /// <summary>Are the records loaded?</summary>
      bool isReady { get; set; }

      /// <summary>All records of the provider.</summary>
      List<Record> Records { get; set; }

      /// <summary>Total play time of all records (in seconds).</summary>
      double TotalPlaytime { get; }

      /// <summary>Total size of all records (in bytes).</summary>
      long TotalSize { get; }

      #endregion


      #region Methods

      /// <summary>Loads the records.</summary>
      /// <param name="forceReload">Reload from the source, not from a cache (default: false, optional).</param>
      void Load(bool forceReload = false);

      #endregion
   }
}
