/*
 * Collects the records of several record providers into one set. OnEnable subscribes to each
 * provider's records and error events, and OnDisable removes them. Load forwards to active,
 * enabled providers. Records merges the providers' lists, sorted by Name, on first access.
 * Readiness requires every non-null provider to be ready.
 */
using System.Linq;
using UnityEngine;
using Crosstales.DJ.Model;
using Crosstales.DJ.Provider;

namespace Crosstales.DJ.Set
{
    /// <summary>Contains all Records from the RecordProviders.</summary>
    [HelpURL("https://docs.example/api/record_set.html")]
    public class RecordSet : BaseSet
    {
        #region Variables

        /// <summary>All record providers for this RecordSet.</summary>
        [Tooltip("All record providers for this RecordSet.")]
        public BaseRecordProvider[] RecordProviders;

        #endregion


        #region Properties

        public override System.Collections.Generic.List<Record> Records
        {
            get
            {
                // The merged list is cached only while non-empty, so if every provider is still
                // empty the merge runs again on each access.
                if (records.Count < 1)
                {
                    System.Collections.Generic.List<Record> result = new System.Collections.Generic.List<Record>();

                    // Providers with a null Records list are skipped along with null providers.
                    foreach (BaseRecordProvider rp in RecordProviders.Where(rp => rp != null && rp.Records != null))
                    {
                        result.AddRange(rp.Records);
                    }

                    records = result.OrderBy(s => s.Name).ToList();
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
                // Starts false, so having no non-null providers means not ready; the loop stops at
                // the first provider that is not ready.
                bool ready = false;

                // Null providers are skipped, as in the other loops.
                foreach (BaseRecordProvider rp in RecordProviders.Where(rp => rp != null))
                {
                    ready = rp.isReady;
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
            if (RecordProviders != null)
            {
                // Each provider's change is forwarded through this set's own handlers, which are
                // removed again in OnDisable.
                foreach (BaseRecordProvider rp in RecordProviders.Where(rp => rp != null))
                {
                    rp.OnRecordsChange += onRecordsChange;
                    rp.OnErrorProvider += onErrorProvider;
                }
            }
        }

        public void OnDisable()
        {
            if (RecordProviders != null)
            {
                foreach (BaseRecordProvider rp in RecordProviders.Where(rp => rp != null))
                {
                    rp.OnRecordsChange -= onRecordsChange;
                    rp.OnErrorProvider -= onErrorProvider;
                }
            }
        }

        #endregion


        #region Public methods

        public override void Load()
        {
            // Providers that are inactive or disabled keep their current records.
            foreach (BaseRecordProvider rp in RecordProviders.Where(rp => rp != null && rp.isActiveAndEnabled))
            {
                rp.Load();
            }
        }

        #endregion
    }
}
