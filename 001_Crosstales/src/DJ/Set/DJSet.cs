/*
 * Combines several child sets into one set. OnEnable subscribes to each child's filter, records
 * and error events, and OnDisable removes the same handlers. Load forwards to active, enabled
 * children. Records merges the children's RecordsByName lists, sorted by Name, on first access.
 * Readiness requires every non-null child to be ready.
 */
using System.Linq;
using UnityEngine;
using Crosstales.DJ.Model;
using Crosstales.DJ.Util;

namespace Crosstales.DJ.Set
{
    /// <summary>Collection of audio records.</summary>
    [HelpURL("https://docs.example/api/dj_set.html")]
    public class DJSet : BaseSet
    {
        #region Variables

        /// <summary>All sets for this DJSet.</summary>
        [Tooltip("All sets for this DJSet.")]
        public BaseSet[] Sets;

        #endregion


        #region Properties

        public override System.Collections.Generic.List<Record> Records
        {
            get
            {
                // The merged list is cached only while it is non-empty; if every child yields
                // nothing, the merge runs again on each access.
                if (records.Count < 1)
                {
                    System.Collections.Generic.List<Record> result = new System.Collections.Generic.List<Record>();

                    foreach (BaseSet s in Sets.Where(rs => rs != null))
                    {
                        result.AddRange(s.RecordsByName());
                    }

                    records = result.OrderBy(s => s.Name).ToList();
                    // randomRecords is cloned from the sorted list, so records must be assigned
                    // before this step.
                    randomRecords = cloneList(records);
                    RandomizeRecords(true);
                }

                return records;
            }
        }

        public override bool isReady
        {
            get
            {
                // Starts false, so a set with no non-null children is not ready; for example,
                // children [ready, not ready, ready] stop at the second and return false.
                bool ready = false;

                // Null entries are skipped, as in the other loops.
                foreach (BaseSet s in Sets.Where(rs => rs != null))
                {
                    ready = s.isReady;
                    if (!ready)
                        break;
                }

                return ready;
            }
        }

        #endregion


        #region MonoBehaviour methods

        public void OnEnable()
        {
            if (Sets != null)
            {
                foreach (BaseSet s in Sets.Where(rs => rs != null))
                {
                    s.OnFilterChange += onFilterChange;
                    s.OnRecordsChange += onRecordsChange;
                    s.OnErrorProvider += onErrorProvider;
                }
            }
        }

        public void OnDisable()
        {
            if (Sets != null)
            {
                foreach (BaseSet s in Sets.Where(rs => rs != null))
                {
                    s.OnFilterChange -= onFilterChange;
                    s.OnRecordsChange -= onRecordsChange;
                    s.OnErrorProvider -= onErrorProvider;
                }
            }
        }

        #endregion


        #region Public methods

        public override void Load()
        {
            // Inactive or disabled children are not loaded, but their records still count in the
            // merge.
            foreach (BaseSet s in Sets.Where(rs => rs != null && rs.isActiveAndEnabled))
            {
                s.Load();
            }
        }

        #endregion

        protected override void onFilterChange()
        {
            // A child's filter change clears this set's own filters before the base notification
            // is raised.
            clearFilters(false, false);

            base.onFilterChange();
        }
    }
}
