/*
 * Builds a list of Record objects from a source chosen by a subclass and tells listeners when the
 * list is ready. Start checks the current mode against the auto-update flags and may call Load.
 * Load clears the list and, in play mode, calls the subclass's load(). That method refills the
 * list and ends with onRecordsChange, which marks the provider ready, clears loading and raises
 * OnRecordsChange. Errors pass through onErrorProvider to OnErrorProvider. The totals are summed
 * over the current list each time they are read.
 */
using System.Linq;
using UnityEngine;
using Crosstales.Common.Util;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;

namespace Crosstales.DJ.Provider
{
    /// <summary>Generic RecordProvider.</summary>
    [ExecuteInEditMode]
    public abstract class BaseRecordProvider : MonoBehaviour, IRecordProvider
    {
        #region Variables

        /// <summary>Auto-update the record list (default: true).</summary>
        [Header("General Behaviour")]
        [Tooltip("Auto-update the record list (default: true).")]
        public bool AutoUpdate = true;

        /// <summary>Load the tag of every Record in the constructor. This is a time-costly operation and can lead to stuttering (default: false).</summary>
        [Header("General Settings")]
        [Tooltip("Load the tag of every Record in the constructor. This is a time-costly operation and can lead to stuttering (default: false).")]
        public bool LoadTag = false;

        /// <summary>Read the file size of every Record in the constructor. This is a time-costly operation and can lead to stuttering (default: false).</summary>
        [Tooltip("Read the file size of every Record in the constructor. This is a time-costly operation and can lead to stuttering (default: false).")]
        public bool ReadFileSize = false;

        /// <summary>Auto-update the record list in Editor (default: false).</summary>
        [Tooltip("Auto-update the record list in Editor (default: false).")]
        public bool AutoUpdateInEditor = false;

        /// <summary>
        /// Backing list for Records; Load clears it and subclasses refill it, but fillRecords swaps
        /// in a new instance, so code that holds the old reference stops seeing updates.
        /// </summary>
        protected System.Collections.Generic.List<Record> records = new System.Collections.Generic.List<Record>();

        /// <summary>
        /// True from the start of a subclass load until onRecordsChange runs; BaseRecordProviderDB
        /// reads it so it does not save a half-built list.
        /// </summary>
        protected bool loading;

        /// <summary>
        /// Set by subclasses when their source list changes, so BaseRecordProviderDB.Load rebuilds
        /// from the source instead of reading the DB file.
        /// </summary>
        protected bool isChanged;

        protected string errorMessage;

        #endregion


        #region Events

        /// <summary>
        /// Raised from onRecordsChange after isReady is set, so handlers can read Records at once.
        /// </summary>
        public event RecordsChange OnRecordsChange;

        public event ErrorProvider OnErrorProvider;

        #endregion


        #region MonoBehaviour methods

        public virtual void Start()
        {
            // AutoUpdate applies only in play mode and AutoUpdateInEditor only in the editor, so
            // turning on one never starts a load in the other.
            if ((AutoUpdate && !BaseHelper.isEditorMode) || (AutoUpdateInEditor && BaseHelper.isEditorMode))
            {
                Load();
            }
        }
        #endregion


        #region Properties

        public bool isLoadTag
        {
            get
            {
                return LoadTag;
            }
            set
            {
                LoadTag = value;
            }
        }

        public bool isReadFileSize
        {
            get
            {
                return ReadFileSize;
            }
            set
            {
                ReadFileSize = value;
            }
        }

        public bool isAutoUpdate
        {
            get
            {
                return AutoUpdate;
            }
            set
            {
                AutoUpdate = value;
            }
        }

        /// <summary>
        /// Set true by onRecordsChange and false at the start of a subclass load; the sets combine
        /// these flags to decide their own readiness.
        /// </summary>
        public bool isReady { get; set; }

        public System.Collections.Generic.List<Record> Records
        {
            get
            {
                return records;
            }
            set
            {
                records = value;
            }
        }

        public double TotalPlaytime
        {
            get
            {
                // Adds up each record's Duration starting from 0.0, so an empty list gives 0.
                return Records.Aggregate(0.0, (current, record) => current + record.Duration);
            }
        }

        public long TotalSize
        {
            get
            {
                return Records.Sum(record => record.FileSize);
            }
        }
        #endregion


        #region Public methods

        /// <summary>
        /// The list is cleared in every mode, but load() runs only outside editor mode, so in the
        /// editor Records is left empty; forceReload is not read here and matters only to
        /// overrides.
        /// </summary>
        public virtual void Load(bool forceReload = false)
        {
            Records.Clear();

            if (!BaseHelper.isEditorMode)
            {
                load();
            }
        }
        #endregion

        #region Protected methods

        protected static string determineAudioFormatExtension(AudioFormat audioFormat = AudioFormat.MP3)
        {
            // Unknown formats keep this wildcard and log a warning; AIFF returns "aif*", so a
            // wildcard pattern matches both .aif and .aiff.
            string extension = "*";

            switch (audioFormat)
            {
                case AudioFormat.MP3:
                    extension = "mp3";
                    break;
                case AudioFormat.OGG:
                    extension = "ogg";
                    break;
                case AudioFormat.XM:
                    extension = "xm";
                    break;
                case AudioFormat.MOD:
                    extension = "mod";
                    break;
                case AudioFormat.IT:
                    extension = "it";
                    break;
                case AudioFormat.S3M:
                    extension = "s3m";
                    break;
                case AudioFormat.WAV:
                    extension = "wav";
                    break;
                case AudioFormat.AIFF:
                    extension = "aif*";
                    break;
                default:
                    Debug.LogWarning("Could not determine audio format!");
                    break;
            }

            return extension;
        }

        protected void fillRecords(string[] list)
        {
            // Capacity is the input length, but entries whose Format is NONE are dropped; for
            // example, three paths with one unrecognised format give two records.
            Records = new System.Collections.Generic.List<Record>(list.Length);

            foreach (Record rec in list.Select(entry => new Record(entry, LoadTag, ReadFileSize)))
            {
                if (rec.Format != AudioFormat.NONE)
                {
                    Records.Add(rec);

                    if (Config.DEBUG)
                        Debug.Log("Record added: " + rec);
                }
                else if (Config.DEBUG)
                {
                    Debug.Log("Record was invalid: " + rec);
                }
            }
        }

        // Events
        protected virtual void onRecordsChange()
        {
            // Ready and loading are updated before listeners run, so a handler that checks isReady
            // or starts another load sees the finished state.
            isReady = true;
            loading = false;

            if (Config.DEBUG)
                Debug.Log("onRecordsChange BaseRecordProvider");

            // With no subscribers the delegate is null, hence the check.
            if (OnRecordsChange != null)
            {
                OnRecordsChange();
            }
        }

        protected virtual void onErrorProvider(string info)
        {
            if (Config.DEBUG)
                Debug.Log("onErrorProvider: " + info);

            if (OnErrorProvider != null)
            {
                OnErrorProvider(info);
            }
        }

        /// <summary>Internal load of the Records.</summary>
        protected abstract void load();
        #endregion
    }
}
