/*
 * Supplies records built from a list of file paths. Awake stores the path count, and Update
 * reloads when that count changes while auto-update applies in the current mode. load() makes a
 * Record for every non-empty path, passing the tag and file-size options, and then calls
 * onRecordsChange.
 */
using System;
using System.Linq;
using UnityEngine;
using Crosstales.DJ.Model;

namespace Crosstales.DJ.Provider
{
    /// <summary>RecordProvider for files.</summary>
    [HelpURL("https://docs.example/api/record_provider_file.html")]
    public class RecordProviderFile : BaseRecordProvider
    {
        #region Variables

        /// <summary>Files (records) with full path.</summary>
        [Header("Specific Settings")]
        [Tooltip("Files (records) with full path.")]
        public System.Collections.Generic.List<string> Files = new System.Collections.Generic.List<string>();

        private int currentFilesSize;

        #endregion


        #region Properties

        /// <summary>Sets or gets the current files.</summary>
        /// <returns>Current files.</returns>
        public System.Collections.Generic.List<string> CurrentFiles
        {
            get
            {
                return Files;
            }
            set
            {
                Files = value;
            }
        }
        #endregion


        #region MonoBehaviour methods

        public void Awake()
        {
            currentFilesSize = CurrentFiles.Count;
        }

        public void Update()
        {
            if ((AutoUpdate && !Crosstales.Common.Util.BaseHelper.isEditorMode) || (AutoUpdateInEditor && Crosstales.Common.Util.BaseHelper.isEditorMode))
            {
                // A changed path at the same count is not detected; only a different count sets
                // isChanged and reloads.
                if (currentFilesSize != CurrentFiles.Count)
                {
                    currentFilesSize = CurrentFiles.Count;
                    isChanged = true;
                    Load();
                }
            }
        }
        #endregion

        #region Implemented methods

        protected override void load()
        {
            isReady = false;
            loading = true;

            Records.Clear();

            // Null or empty paths are skipped, and unlike fillRecords the entries are not filtered
            // by Format; for example, ["a.mp3", "", null] gives one record. LoadTag and
            // ReadFileSize make each Record do its costly reading here.
            foreach (string url in Files.Where(url => !String.IsNullOrEmpty(url)))
            {
                Records.Add(new Record(url, LoadTag, ReadFileSize));
            }

            onRecordsChange();
        }
        #endregion
    }
}
