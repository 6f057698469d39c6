using System.Linq;
using UnityEngine;
using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Util;

namespace Crosstales.DJ.Set
{
    /// <summary>Base class for all sets of records.</summary>
    public abstract class BaseSet : MonoBehaviour
    {
        #region Variables

        /// <summary>All records of the set, sorted by name (filled by the subclasses in 'Records').</summary>
        protected System.Collections.Generic.List<Record> records = new System.Collections.Generic.List<Record>();

        /// <summary>The same records as 'records', in random order.</summary>
        protected System.Collections.Generic.List<Record> randomRecords = new System.Collections.Generic.List<Record>();

        /// <summary>Filtered lists per filter, made from 'records' and 'randomRecords' on first use.</summary>
        private readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Record>> filteredRecords = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Record>>();

        private readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Record>> filteredRandomRecords = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Record>>();

        /// <summary>The one current position for Next, Previous and RecordByIndex; it starts on the first record.</summary>
        private int currentIndex;

        private static readonly System.Random rnd = new System.Random();

        #endregion


        #region Events

        public event FilterChange OnFilterChange;

        public event RecordsChange OnRecordsChange;

        public event ErrorProvider OnErrorProvider;

        #endregion


        #region Properties

        /// <summary>All records of the set, sorted by name.</summary>
        public abstract System.Collections.Generic.List<Record> Records { get; }

        /// <summary>Is the set ready?</summary>
        public abstract bool isReady { get; }

        /// <summary>Total playtime of all records (in seconds).</summary>
        public double TotalPlaytime
        {
            get
            {
                return PlaytimeRecords();
            }
        }

        /// <summary>Total size of all records (in bytes).</summary>
        public long TotalSize
        {
            get
            {
                return SizeRecords();
            }
        }

        #endregion


        #region Public methods

        /// <summary>Loads all records of the set.</summary>
        public abstract void Load();

        /// <summary>Returns the records sorted by name.</summary>
        /// <param name="descending">Sort descending (default: false, optional).</param>
        /// <param name="filter">Filter for the records (optional).</param>
        /// <returns>Records sorted by name (can be empty).</returns>
        public System.Collections.Generic.List<Record> RecordsByName(bool descending = false, RecordFilter filter = null)
        {
            System.Collections.Generic.List<Record> result = cloneList(filteredList(false, filter));

            if (descending)
                result.Reverse();

            return result;
        }

        /// <summary>Returns the records of the set.</summary>
        /// <param name="random">Random order (default: false, optional).</param>
        /// <param name="filter">Filter for the records (optional).</param>
        /// <returns>Records of the set (can be empty).</returns>
        public System.Collections.Generic.List<Record> GetRecords(bool random = false, RecordFilter filter = null)
        {
            return cloneList(filteredList(random, filter));
        }

        /// <summary>Returns the number of records.</summary>
        /// <param name="filter">Filter for the records (optional).</param>
        /// <returns>Number of records.</returns>
        public int CountRecords(RecordFilter filter = null)
        {
            return filteredList(false, filter).Count;
        }

        /// <summary>Returns the playtime of the records (in seconds).</summary>
        /// <param name="filter">Filter for the records (optional).</param>
        /// <returns>Playtime of the records.</returns>
        public double PlaytimeRecords(RecordFilter filter = null)
        {
            return filteredList(false, filter).Aggregate(0.0, (current, record) => current + record.Duration);
        }

        /// <summary>Returns the size of the records (in bytes).</summary>
        /// <param name="filter">Filter for the records (optional).</param>
        /// <returns>Size of the records.</returns>
        public long SizeRecords(RecordFilter filter = null)
        {
            return filteredList(false, filter).Sum(record => record.FileSize);
        }

        /// <summary>Moves to the next record; after the last one comes the first.</summary>
        /// <param name="random">Random order (default: false, optional).</param>
        /// <param name="filter">Filter for the records (optional).</param>
        /// <returns>Next record or null if there is none.</returns>
        public Record Next(bool random = false, RecordFilter filter = null)
        {
            System.Collections.Generic.List<Record> list = filteredList(random, filter);

            if (list.Count == 0)
                return null;

            currentIndex = currentIndex < 0 || currentIndex + 1 >= list.Count ? 0 : currentIndex + 1;

            return list[currentIndex];
        }

        /// <summary>Moves to the previous record; before the first one comes the last.</summary>
        /// <param name="random">Random order (default: false, optional).</param>
        /// <param name="filter">Filter for the records (optional).</param>
        /// <returns>Previous record or null if there is none.</returns>
        public Record Previous(bool random = false, RecordFilter filter = null)
        {
            System.Collections.Generic.List<Record> list = filteredList(random, filter);

            if (list.Count == 0)
                return null;

            currentIndex = currentIndex <= 0 || currentIndex > list.Count ? list.Count - 1 : currentIndex - 1;

            return list[currentIndex];
        }

        /// <summary>Returns the record at an index and makes it the current one.</summary>
        /// <param name="random">Random order.</param>
        /// <param name="index">Index of the record; an index outside the list stands for the current record.</param>
        /// <param name="filter">Filter for the records (optional).</param>
        /// <returns>Record or null if there is none.</returns>
        public Record RecordByIndex(bool random, int index, RecordFilter filter = null)
        {
            System.Collections.Generic.List<Record> list = filteredList(random, filter);

            if (list.Count == 0)
                return null;

            if (index >= 0 && index < list.Count)
            {
                currentIndex = index;
            }
            else if (currentIndex < 0 || currentIndex >= list.Count)
            {
                currentIndex = 0;
            }

            return list[currentIndex];
        }

        /// <summary>Makes a new random order of the records.</summary>
        /// <param name="isCloned">True if 'randomRecords' is already a fresh copy of 'records' (as the 'Records' getters make it), otherwise it is copied from 'Records' first (default: false, optional).</param>
        public void RandomizeRecords(bool isCloned = false)
        {
            if (!isCloned)
                randomRecords = cloneList(Records);

            // Fisher-Yates shuffle
            for (int ii = randomRecords.Count - 1; ii > 0; ii--)
            {
                int jj = rnd.Next(ii + 1);
                Record temp = randomRecords[ii];
                randomRecords[ii] = randomRecords[jj];
                randomRecords[jj] = temp;
            }

            filteredRandomRecords.Clear();
        }

        #endregion


        #region Protected methods

        /// <summary>Drops the filtered lists.</summary>
        /// <param name="clearRecords">Also drop 'records' and 'randomRecords', so 'Records' rebuilds on its next read (default: true, optional).</param>
        /// <param name="resetIndex">Move the current position back to the first record (default: true, optional).</param>
        protected void clearFilters(bool clearRecords = true, bool resetIndex = true)
        {
            filteredRecords.Clear();
            filteredRandomRecords.Clear();

            if (clearRecords)
            {
                records = new System.Collections.Generic.List<Record>();
                randomRecords = new System.Collections.Generic.List<Record>();
            }

            if (resetIndex)
                currentIndex = 0;
        }

        /// <summary>Returns a new list with the same records.</summary>
        protected static System.Collections.Generic.List<Record> cloneList(System.Collections.Generic.List<Record> list)
        {
            return new System.Collections.Generic.List<Record>(list);
        }

        // Events
        protected virtual void onFilterChange()
        {
            if (Config.DEBUG)
                Debug.Log("onFilterChange BaseSet");

            if (OnFilterChange != null)
            {
                OnFilterChange();
            }
        }

        protected virtual void onRecordsChange()
        {
            // The lists are dropped before the listeners are told, so they read the new records.
            clearFilters();

            if (Config.DEBUG)
                Debug.Log("onRecordsChange BaseSet");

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

        #endregion


        #region Private methods

        /// <summary>Returns the cached list of the records that match the filter (a null filter matches all).</summary>
        private System.Collections.Generic.List<Record> filteredList(bool random, RecordFilter filter)
        {
            // Reading 'Records' builds both lists if they were dropped.
            System.Collections.Generic.List<Record> all = Records;

            if (random)
                all = randomRecords;

            if (filter == null)
                return all;

            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Record>> cache = random ? filteredRandomRecords : filteredRecords;
            string key = filterKey(filter);

            if (!cache.TryGetValue(key, out System.Collections.Generic.List<Record> result))
            {
                result = all.Where(record => isMatch(record, filter)).ToList();
                cache.Add(key, result);
            }

            return result;
        }

        /// <summary>Key of all filter fields (a filter may be changed in place, so the object itself is no key).</summary>
        private static string filterKey(RecordFilter filter)
        {
            return string.Join("\n", filter.FilePath, filter.Name, filter.Title, filter.Artist, filter.Album, filter.Genres, filter.YearMin, filter.YearMax, filter.Format);
        }

        private static bool isMatch(Record record, RecordFilter filter)
        {
            return contains(record.FilePath, filter.FilePath) &&
                   contains(record.Name, filter.Name) &&
                   contains(record.Title, filter.Title) &&
                   contains(record.Artist, filter.Artist) &&
                   contains(record.Album, filter.Album) &&
                   contains(record.Genre, filter.Genres) &&
                   contains(record.Format.ToString(), filter.Format) &&
                   record.Year >= filter.YearMin && record.Year <= filter.YearMax;
        }

        /// <summary>An empty part matches all; otherwise the value must contain it (ignoring case).</summary>
        private static bool contains(string value, string part)
        {
            return string.IsNullOrEmpty(part) || value != null && value.CTContains(part);
        }

        #endregion
    }
}
