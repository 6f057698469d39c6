/*
 * Holds search criteria for records: text fragments per field, an inclusive year range and a
 * format fragment, with empty strings and the 0 to 9999 year range as neutral defaults.
 * isFiltering reports whether any criterion differs from those defaults, and Equals and
 * GetHashCode compare filters by value.
 */
using System;
using System.Text;
using UnityEngine;

namespace Crosstales.DJ.Model
{
    /// <summary>Filter-object for played sounds.</summary>
    [Serializable]
    public class RecordFilter
    {
        #region Variables

        /// <summary>Part of the record file path.</summary>
        [Tooltip("Part of the record file path.")]
        public string FilePath = string.Empty;

        /// <summary>Part of the record names.</summary>
        [Tooltip("Part of the record names.")]
        public string Name = string.Empty;

        /// <summary>Part of the record title.</summary>
        [Tooltip("Part of the record title.")]
        public string Title = string.Empty;

        /// <summary>Part of the record artist</summary>
        [Tooltip("Part of the record artist")]
        public string Artist = string.Empty;

        /// <summary>Part of the record album.</summary>
        [Tooltip("Part of the record album.")]
        public string Album = string.Empty;

        /// <summary>Part of the record genres.</summary>
        [Tooltip("Part of the record genres.")]
        public string Genres = string.Empty;

        /// <summary>Minimal year of the record (default: 0).</summary>
        [Tooltip("Minimal year of the record (default: 0).")]
        [Range(0, 9998)]
        public int YearMin;

        /// <summary>Maximal year of the record (default: 9999).</summary>
        [Tooltip("Maximal year of the record (default: 9999).")]
        [Range(1, 9999)]
        public int YearMax = 9999;

        /// <summary>Part of the record formats.</summary>
        [Tooltip("Part of the record formats.")]
        public string Format = string.Empty;

        #endregion


        #region Constructors

        /// <summary>Default constructor.</summary>
        public RecordFilter()
        {
        }

        /// <summary>Copy constructor.</summary>
        /// <param name="filter">RecordFilter to copy from.</param>
        public RecordFilter(RecordFilter filter)
        {
            // Copies every field, giving an independent filter with the same criteria.
            FilePath = filter.FilePath;
            Name = filter.Name;
            Title = filter.Title;
            Artist = filter.Artist;
            Album = filter.Album;
            Genres = filter.Genres;
            YearMin = filter.YearMin;
            YearMax = filter.YearMax;
            Format = filter.Format;
        }

        #endregion


        #region Properties

        /// <summary>
        /// True as soon as any text field is non-empty, or the year range is narrowed from the
        /// defaults. Example: YearMin 1990 with everything else at its default still counts as
        /// filtering.
        /// </summary>
        public bool isFiltering =>
            !string.IsNullOrEmpty(FilePath) ||
            !string.IsNullOrEmpty(Name) ||
            !string.IsNullOrEmpty(Title) ||
            !string.IsNullOrEmpty(Artist) ||
            !string.IsNullOrEmpty(Album) ||
            !string.IsNullOrEmpty(Genres) ||
            YearMin > 0 ||
            YearMax < 9999 ||
            !string.IsNullOrEmpty(Format);

        #endregion


        #region Overriden methods

        public override bool Equals(object obj)
        {
            // Only an object of exactly the same runtime type can be equal; a subclass instance
            // never is.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            RecordFilter p = (RecordFilter)obj;

            // Each string is compared with an ordinal, case-sensitive match, so "Rock" and "rock"
            // make two filters unequal.
            return FilePath.Equals(p.FilePath) &&
                Name.Equals(p.Name) &&
                Title.Equals(p.Title) &&
                Artist.Equals(p.Artist) &&
                Album.Equals(p.Album) &&
                Genres.Equals(p.Genres) &&
                YearMin == p.YearMin &&
                YearMax == p.YearMax &&
                Format.Equals(p.Format);
        }

        public override int GetHashCode()
        {
            // FilePath is not part of the hash. Filters that are equal under Equals still get
            // equal hashes, because Equals compares every hashed field. The multiplications can
            // wrap around in the default unchecked context, which still gives a valid hash.
            return Name.GetHashCode() * 17 + Title.GetHashCode() * 17 + Artist.GetHashCode() * 17 +
                Album.GetHashCode() * 17 + Genres.GetHashCode() * 17 + YearMin + YearMax + Format.GetHashCode() * 17;
        }

        /// <summary>
        /// Lists every criterion except FilePath, followed by the computed isFiltering flag,
        /// between the shared start and end markers.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();

            result.Append(GetType().Name);

            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_START);

            result.Append("Name='");
            result.Append(Name);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Title='");
            result.Append(Title);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Artist='");
            result.Append(Artist);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Album='");
            result.Append(Album);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Genres='");
            result.Append(Genres);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("YearMin='");
            result.Append(YearMin);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("YearMax='");
            result.Append(YearMax);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Format='");
            result.Append(Format);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("isFiltering='");
            result.Append(isFiltering);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER_END);

            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_END);

            return result.ToString();
        }

        #endregion
    }
}
