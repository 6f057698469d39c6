using UnityEngine;
using System.IO;
using Crosstales.Common.Util;
using Crosstales.DJ.Model;

namespace Crosstales.DJ.Provider
{
    /// <summary>Base class for DB consuming RecordProvider.</summary>
    [ExecuteInEditMode]
    public abstract class BaseRecordProviderDB : BaseRecordProvider, IRecordProviderDB
    {
        #region Variables

        /// <summary>Use a database file to store the processed records (default: true).</summary>
        [Tooltip("Use a database file to store the processed records (default: true).")]
        public bool UseDatabase = true;

        /// <summary>ID of the data.</summary>
        [HideInInspector]
        public string uid;

        #endregion


        #region MonoBehaviour methods

        /// <summary>
        /// Records are saved on destroy so the next run can load the processed list instead of
        /// rebuilding it; not while a load is pending, as the list is not complete then.
        /// </summary>
        public virtual void OnDestroy()
        {
            if (UseDatabase && !BaseHelper.isEditorMode && !loading)
            {
                SaveDB();
            }
        }
        #endregion


        #region Properties

        /// <summary>Returns true if the DB-file exists.</summary>
        /// <returns>True if the DB-file exists.</returns>
        public bool hasDBFile
        {
            get
            {
                return File.Exists(DBFilePath);
            }
        }

        /// <summary>Absolute path to the DB-file.</summary>
        /// <returns>Absolute path to the DB-file.</returns>
        public string DBFilePath
        {
            get
            {
                // The file name comes from uid, so providers sharing a uid share one DB file; an
                // empty uid gives a file named only ".djdb".
                return Application.persistentDataPath + "/" + uid + ".djdb";
            }
        }
        #endregion


        #region Public methods

        public override void Load(bool forceReload = false)
        {
            Records.Clear();

            // The DB file is used only if allowed, not forced, the source has not changed, and the
            // file exists.
            if (UseDatabase && !forceReload && !isChanged && hasDBFile)
            {
                loading = true;

                if (BaseHelper.isEditorMode)
                {
                    loadFile();
                }
                else
                {
                    // In play mode the read is delayed by 0.2 seconds through Invoke, which calls
                    // the method by name, so renaming loadFile breaks this.
                    Invoke("loadFile", 0.2f);
                }
            }
            else
            {
                // Falls back to a full rebuild from the source.
                base.Load(forceReload);
            }
        }

        /// <summary>Save the current database.</summary>
        /// <param name="filePath">Absolute path to the DB-file (optional).</param>
        public virtual void SaveDB(string filePath = "")
        {
            // An empty path writes to the default DB file.
            XmlHelper.SerializeToFile(records, string.IsNullOrEmpty(filePath) ? DBFilePath : filePath);
        }

        /// <summary>Load the current database.</summary>
        /// <param name="filePath">Absolute path to the DB-file (optional).</param>
        public virtual void LoadDB(string filePath = "")
        {
            loading = true;
            loadFile(filePath);
        }

        /// <summary>Deletes the current database-file.</summary>
        public void DeleteDB()
        {
            try
            {
                if (hasDBFile)
                {
                    File.Delete(DBFilePath);
                    // After deletion the records are rebuilt from the source, bypassing any cache.
                    Load(true);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Could not delete the DB-file: " + ex);
            }
        }
        #endregion

        #region Private methods

        private void loadFile()
        {
            loadFile(DBFilePath);
        }

        private void loadFile(string filePath)
        {
            // An empty path reads the default DB file.
            records = XmlHelper.DeserializeFromFile<System.Collections.Generic.List<Record>>(string.IsNullOrEmpty(filePath) ? DBFilePath : filePath, false);

            isReady = true;

            // Notifies listeners exactly as a source load does, so sets cannot tell the two apart.
            onRecordsChange();
        }

        #endregion
    }
}
