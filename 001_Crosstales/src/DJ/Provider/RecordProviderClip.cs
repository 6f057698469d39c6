/*
 * Supplies records built from a list of Unity AudioClips. Awake stores the clip count. Each
 * Update, if auto-update applies in the current mode, compares the count with the stored one and
 * reloads when it differs. load() turns every non-null clip into a Record and then calls
 * onRecordsChange.
 */
using System.Linq;
using UnityEngine;
using Crosstales.DJ.Model;

namespace Crosstales.DJ.Provider
{
    /// <summary>RecordProvider for Clips.</summary>
    [HelpURL("https://docs.example/api/record_provider_clip.html")]
    public class RecordProviderClip : BaseRecordProvider
    {
        #region Variables

        /// <summary>Path containing the records.</summary>
        [Header("Specific Settings")]
        [Tooltip("Path containing the records.")]
        public System.Collections.Generic.List<AudioClip> Clips = new System.Collections.Generic.List<AudioClip>();

        private int currentClipsSize;

        #endregion


        #region Properties

        /// <summary>Sets or gets the current clips.</summary>
        /// <returns>Current clips.</returns>
        public System.Collections.Generic.List<AudioClip> CurrentClips
        {
            get
            {
                return Clips;
            }
            set
            {
                Clips = value;
            }
        }
        #endregion


        #region MonoBehaviour methods

        public void Awake()
        {
            currentClipsSize = CurrentClips.Count;
        }

        public void Update()
        {
            if ((AutoUpdate && !Crosstales.Common.Util.BaseHelper.isEditorMode) || (AutoUpdateInEditor && Crosstales.Common.Util.BaseHelper.isEditorMode))
            {
                // Only the count is compared, so swapping one clip for another at the same count
                // does not trigger a reload.
                if (currentClipsSize != CurrentClips.Count)
                {
                    currentClipsSize = CurrentClips.Count;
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

            // Null slots are skipped; for example, Clips [a, null, b] gives two records in list
            // order.
            foreach (AudioClip clip in Clips.Where(clip => clip != null))
            {
                Records.Add(new Record(clip));
            }

            onRecordsChange();
        }
        #endregion
    }
}
