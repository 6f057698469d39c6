/*
 * Describes one audio record, given by a local path, a URL or an AudioClip, and fills in its
 * metadata lazily. The title, artist, album, genre and year getters call parseInfo on first use;
 * it splits the file name on '-' and then lets an already loaded TagLib tag override those values.
 * Tag and FileSize load on first access through loadTag and readFileSize, each behind a loading
 * flag, and each ends by calling parseInfo again. Duration uses the clip length when a clip is set
 * and otherwise estimates it from the file size. MusicInfo and MusicInfoLabels build matching text
 * blocks, while the two string dumps show the current state.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Crosstales.Common.Util;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model.Enum;
using Crosstales.TagLib;

namespace Crosstales.DJ.Model
{
    /// <summary>Data model for a record.</summary>
    [Serializable]
    public class Record
    {
        #region Variables

        /// <summary>File path or URL of the audio record.</summary>
        [Tooltip("File path or URL of the audio record.")]
        public string FilePath;

        /// <summary>AudioClip of the audio record.</summary>
        [Tooltip("AudioClip of the audio record.")] [XmlIgnore] public AudioClip Clip;

        [HideInInspector] public int Channels = 2;

        [HideInInspector] public int SampleRate = 44100;
        [HideInInspector] public int Samples;

        /// <summary>
        /// Cache for Name, which stays null until the getter can resolve it.
        /// </summary>
        private string name;

        /// <summary>
        /// Null here, like in artist, album and genre below, means "not parsed yet". parseInfo sets
        /// all four to at least an empty string, so each getter parses only once.
        /// </summary>
        private string title;
        private string artist;
        private string album;
        private float duration;
        private string genre;
        /// <summary>
        /// -1 marks the year as not parsed yet. parseInfo sets it to 0, or to the tag year.
        /// </summary>
        private int year = -1;
        /// <summary>
        /// Overwritten on every Format get when the path has a known extension, so a value set
        /// through the setter survives only for other paths or when no path is set.
        /// </summary>
        private AudioFormat format;
        private long fileSize;
        /// <summary>
        /// Filled only by loadTag or by the copy constructor. parseInfo reads this field directly,
        /// so tag values only take part after a load.
        /// </summary>
        private Tag tag;

        //Other
        private bool loadingTag;

        /// <summary>
        /// Built once by parseSpotifyUrl on the first SpotifyUrl get, and not rebuilt if Artist or
        /// Title change afterwards.
        /// </summary>
        private string spotifyUrl;

        private string lyricsUrl;
        /// <summary>
        /// Re-entry guard: set before readFileSize runs and cleared at its end, so a nested
        /// FileSize access during the read returns the current field instead of starting another
        /// read.
        /// </summary>
        private bool loadingFileSize;

        /// <summary>
        /// Separator used by parseInfo to split a file name into its album, year, artist and title
        /// parts.
        /// </summary>
        private static readonly char[] splitChar = { '-' };
        
        /// <summary>
        /// Matches every run of characters that are not ASCII letters or digits; parseLyricsUrl
        /// removes these runs entirely.
        /// </summary>
        private static readonly Regex lyricsRegex = new Regex("[^A-Za-z0-9]+");

        #endregion


        #region Constructors

        /// <summary>Default constructor.</summary>
        public Record()
        {
            // Both flags start false, so the first Tag or FileSize access on a new instance tries
            // to load.
            isFileSizeLoaded = false;
            isTagLoaded = false;
        }

        /// <summary>Single constructor.</summary>
        /// <param name="filePath">File path or URL of the audio record.</param>
        /// <param name="loadTag">Loads the tag on construction (default: false, optional).</param>
        /// <param name="readFileSize">Load the file size parse info on construction (default: false, optional).</param>
        public Record(string filePath, bool loadTag = false, bool readFileSize = false) : this()
        {
            FilePath = filePath;

            // Reading the Tag property triggers loadTag for a local MP3, OGG or AIFF file. The
            // local variable only forces that load; it is not used otherwise.
            if (loadTag && HasTag)
            {
                Tag tag = Tag;

                if (Crosstales.Common.Util.BaseConstants.DEV_DEBUG)
                    Debug.Log($"Record with Tag loaded: {tag}");
            }

            if (readFileSize)
            {
                // Reading FileSize runs readFileSize, which queries the file system for a local
                // path or sends a HEAD request for a URL.
                long size = FileSize;

                if (Crosstales.Common.Util.BaseConstants.DEV_DEBUG)
                    Debug.Log($"Record with FileSize loaded: {size}");
            }
        }

        /// <summary>Copy constructor.</summary>
        /// <param name="copyMe">Record to copy from.</param>
        public Record(Record copyMe) : this()
        {
            FilePath = copyMe.FilePath;
            Clip = copyMe.Clip;

            // Values pass through the setters, so Duration stores an absolute value. Because
            // this() reset both loaded flags, the copy reads its file size and tag again on first
            // access.
            Duration = copyMe.duration;
            Name = copyMe.name;

            Title = copyMe.title;
            Artist = copyMe.artist;
            Album = copyMe.album;
            Genre = copyMe.genre;
            Year = copyMe.year;
            
            Format = copyMe.format;

            // Only the field is copied. isFileSizeLoaded stays false, so the first FileSize get on
            // the copy reads the size again.
            FileSize = copyMe.fileSize;

            // The field copy shares the same Tag object between both records rather than creating
            // a new tag.
            tag = copyMe.tag;
        }

        /// <summary>M3U entry constructor.</summary>
        /// <param name="entry">M3U entry.</param>
        /// <param name="loadTag">Load the tag (default: false).</param>
        /// <param name="readFileSize">Read the file size (default: false, optional).</param>
        public Record(M3UEntry entry, bool loadTag, bool readFileSize) : this(entry.FilePath, loadTag, readFileSize)
        {
            // The Duration setter stores the absolute value, so a length of -1 becomes 1 second.
            // Because title is set after the chained constructor, the entry title replaces
            // anything a tag load parsed there.
            Duration = entry.Length;
            title = entry.Title;
        }

        /// <summary>PLS entry constructor.</summary>
        /// <param name="entry">PLS entry.</param>
        /// <param name="loadTag">Load the tag (default: false).</param>
        /// <param name="readFileSize">Read the file size (default: false, optional).</param>
        public Record(PLSEntry entry, bool loadTag, bool readFileSize) : this(entry.FilePath, loadTag, readFileSize)
        {
            // Same order as in the M3U constructor: the entry values are applied after any tag or
            // size load done by this(filePath, ...).
            Duration = entry.Length;
            title = entry.Title;
        }

        /// <summary>AudioClip constructor.</summary>
        public Record(AudioClip clip) : this()
        {
            // Only the clip is set. Name, Duration and the parsed fields are then taken from the
            // clip, and Format logs a warning only when neither a path nor a clip is available.
            Clip = clip;
        }

        #endregion


        #region Properties

        /// <summary>Is the tag loaded?</summary>
        /// <returns>True if the tag is loaded.</returns>
        public bool isTagLoaded { get; set; }

        /// <summary>Is the file size loaded?</summary>
        /// <returns>True if the file size was loaded.</returns>
        public bool isFileSizeLoaded { get; set; }

        /// <summary>Is the record a local file?</summary>
        /// <returns>True if the file path is local.</returns>
        public bool isLocalFile => !string.IsNullOrEmpty(FilePath) && !FilePath.StartsWith("http", StringComparison.OrdinalIgnoreCase);
            
        /// <summary>Name of the record (no path and extension).</summary>
        /// <returns>Name of the record, without path and extension.</returns>
        public string Name
        {
            // Resolved once and cached. A missing local file leaves name null, so the file system
            // is checked again on the next get.
            get
            {
                if (name == null)
                {
                    if (Clip == null)
                    {
                        if (!string.IsNullOrEmpty(FilePath))
                        {
                            if (isLocalFile)
                            {
                                try
                                {
                                    if (File.Exists(FilePath))
                                    {
                                        // Path.GetFileName keeps the extension, for example
                                        // "song.mp3"; parseInfo removes it later at the first dot.
                                        name = Path.GetFileName(FilePath);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure is only logged, and name stays null.
                                    Debug.LogWarning($"Could not read file name: {ex}");
                                }
                            }
                            else
                            {
                                int pos = 0;

                                if (FilePath.LastIndexOf("/") > 0)
                                {
                                    pos = FilePath.LastIndexOf("/") + 1;
                                }
                                else
                                {
                                    pos = FilePath.LastIndexOf("\\") + 1;
                                }

                                name = FilePath.Substring(pos);
                            }
                        }
                    }
                    else
                    {
                        // A clip always wins over FilePath, even when a path is set too.
                        name = Clip.name;
                    }
                }

                return name;
            }
            set { name = value; }
        }

        /// <summary>Title of the record.</summary>
        /// <returns>Title of the record.</returns>
        public string Title
        {
            get
            {
                // The first get calls parseInfo, which fills every parsed field at once. A title
                // set through the setter (or by an entry constructor) is kept unless a later
                // parseInfo run, for example from MusicInfo or a tag load, overwrites it.
                if (title == null)
                {
                    parseInfo();
                }

                return title;
            }
            set { title = value; }
        }

        /// <summary>Artist of the record.</summary>
        /// <returns>Artist of the record.</returns>
        public string Artist
        {
            get
            {
                if (artist == null)
                {
                    parseInfo();
                }

                return artist;
            }
            set { artist = value; }
        }

        /// <summary>Album of the record.</summary>
        /// <returns>Album of the record.</returns>
        public string Album
        {
            get
            {
                if (album == null)
                {
                    parseInfo();
                }

                return album;
            }
            set { album = value; }
        }

        /// <summary>Duration of the record (in seconds).</summary>
        /// <returns>Duration of the record (in seconds).</returns>
        public float Duration
        {
            get
            {
                // A clip's length always replaces the cached value. Without a clip, an estimate is
                // computed only while the stored duration is not positive; with a FileSize of 0
                // the result stays 0 and is computed again on the next get.
                if (Clip == null)
                {
                    if (duration <= 0f)
                    {
                        switch (Format)
                        {
                            case AudioFormat.MP3:
                            case AudioFormat.OGG:
                                // Example: a 4,915,200-byte MP3 gives 4,915,200 / 16384 = 300
                                // seconds.
                                duration = FileSize / 16384f; //128 kb/s = 16 kb/s (factor 1024 as byte = Mb)
                                break;
                            case AudioFormat.WAV:
                            case AudioFormat.AIFF:
                                // Example: an 18,022,400-byte WAV gives 18,022,400 / 180224 = 100
                                // seconds.
                                duration = FileSize / 180224f;
                                break;
                            case AudioFormat.XM:
                            case AudioFormat.MOD:
                            case AudioFormat.IT:
                            case AudioFormat.S3M:
                            default:
                                // Tracker formats and any unrecognised format share this divisor;
                                // for example, 307,200 bytes gives 100 seconds.
                                duration = FileSize / 3072f;
                                break;
                        }
                    }
                }
                else
                {
                    duration = Clip.length;
                }

                return duration;
            }
            // Negative input is stored as its absolute value, so a duration can never be negative.
            set { duration = Mathf.Abs(value); }
        }

        /// <summary>Genre(s) of the record.</summary>
        /// <returns>Genre(s) of the record.</returns>
        public string Genre
        {
            get
            {
                if (genre == null)
                {
                    parseInfo();
                }

                return genre;
            }
            set { genre = value; }
        }

        /// <summary>Year of the release of the record.</summary>
        /// <returns>Year of the release of the record.</returns>
        public int Year
        {
            get
            {
                // The check is against -1, not 0. After parseInfo sets year to 0 (no tag year),
                // later gets do not parse again.
                if (year == -1)
                {
                    parseInfo();
                }

                return year;
            }
            set { year = value; }
        }


        /// <summary>The URL of a local or remote file.</summary>
        /// <returns>The full URL of a local or remote file.</returns>
        public string Url
        {
            get
            {
                // Returns an empty string for a local path whose file does not exist, and also for
                // an empty path. Remote paths are not checked before the conversion.
                if (!string.IsNullOrEmpty(FilePath) && (!isLocalFile || File.Exists(FilePath)))
                {
                    return BaseHelper.ValidURLFromFilePath(FilePath);
                }

                return string.Empty;
            }
        }

        /// <summary>File size of the record.</summary>
        /// <returns>File size of the record.</returns>
        public long FileSize
        {
            get
            {
                // The read is skipped once isFileSizeLoaded is set, or while a read is already
                // running. readFileSize sets the loaded flag only when it actually queried a path,
                // so a record with a clip or no Url tries again on each get.
                if (!isFileSizeLoaded && !loadingFileSize)
                {
                    loadingFileSize = true;

                    readFileSize();
                }

                return fileSize;
            }
            set { fileSize = value; }
        }

        /// <summary>Does the file have a TagLib tag?</summary>
        /// <returns>True if the file has a TagLib tag.</returns>
        public bool HasTag => hasID3Tag || hasXiphComment || hasAiffTag;

        /// <summary>TagLib.Tag of the record.</summary>
        /// <returns>TagLib.Tag of the record.</returns>
        public Tag Tag
        {
            get
            {
                // Loading happens only for local MP3, OGG or AIFF files. loadTag sets isTagLoaded
                // even when reading fails, so a failed file is not retried and Tag stays null.
                if (!isTagLoaded && HasTag && isLocalFile && !loadingTag)
                {
                    loadingTag = true;

                    loadTag();
                }

                return tag;
            }
        }

        /// <summary>Audio format of the record.</summary>
        /// <returns>Audio format of the record.</returns>
        public AudioFormat Format
        {
            get
            {
                // Detection uses only the file extension, case-insensitively, checked on every
                // get; ".aif" and ".aiff" both map to AIFF.
                if (!string.IsNullOrEmpty(FilePath))
                {
                    if (FilePath.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.MP3;
                    }
                    else if (FilePath.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.OGG;
                    }
                    else if (FilePath.EndsWith(".xm", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.XM;
                    }
                    else if (FilePath.EndsWith(".it", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.IT;
                    }
                    else if (FilePath.EndsWith(".mod", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.MOD;
                    }
                    else if (FilePath.EndsWith(".s3m", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.S3M;
                    }
                    else if (FilePath.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.WAV;
                    }
                    else if (FilePath.EndsWith(".aif", StringComparison.OrdinalIgnoreCase) || FilePath.EndsWith(".aiff", StringComparison.OrdinalIgnoreCase))
                    {
                        format = AudioFormat.AIFF;
                    }
                }
                else if (Clip == null)
                {
                    // The warning fires on every Format get while no path and no clip are set.
                    // HasTag, Duration and MusicInfo all read Format.
                    Debug.LogWarning("'FilePath' is null or empty! Could not determine audio format!");
                }

                return format;
            }
            set { format = value; }
        }

        /// <summary>URL of the Record on Spotify.</summary>
        /// <returns>URL of the Record on Spotify.</returns>
        public string SpotifyUrl
        {
            get
            {
                if (spotifyUrl == null)
                {
                    // Reading Artist and Title here may trigger parseInfo first.
                    parseSpotifyUrl();
                }

                return spotifyUrl;
            }
        }

        /// <summary>URL of the lyrics of the Record.</summary>
        /// <returns>URL of the lyrics of the Record.</returns>
        public string LyricsUrl
        {
            get
            {
                if (lyricsUrl == null)
                {
                    // Built once from the current Artist and Title, and cached after that.
                    parseLyricsUrl();
                }

                return lyricsUrl;
            }
        }

        /// <summary>Shortened track info in the format "[Title] -[Artist]".</summary>
        /// <returns>Shortened track info in the format "[Title] -[Artist]".</returns>
        public string TrackInfo => Title + " - " + Artist;

        #endregion

        #region Methods

        /// <summary>Collects music info like file size, length, etc.</summary>
        /// <param name="forceTag">Parse the Tag on forced load (default: true, optional).</param>
        /// <param name="withLabel">Add info as label (default: true, optional).</param>
        /// <param name="maxLength">Max length of the text (default: 0, optional).</param>
        /// <returns>Music info as formatted string or an empty string if the file doesn't exists.</returns>
        public string MusicInfo(bool forceTag = true, bool withLabel = true, int maxLength = 0)
        {
            // && binds tighter than ||, so the block runs either for a non-empty path that is
            // remote or exists on disk, or for any record with a clip.
            if (!string.IsNullOrEmpty(FilePath) && (!isLocalFile || File.Exists(FilePath)) || Clip != null)
            {
                // Resets and re-derives every parsed field from the name and the loaded tag.
                // Values set earlier through the setters are replaced here.
                parseInfo();

                var result = new StringBuilder();

                if (withLabel)
                    result.Append("Title:\t");

                result.AppendLine(limitLength(Title, maxLength));

                if (withLabel)
                    result.Append("Artist:\t");

                // Reading Tag may load the tag now. Its joined performers are preferred, and the
                // parsed Artist is the fallback when they are empty.
                if (forceTag && Tag != null)
                {
                    result.AppendLine(limitLength(string.IsNullOrEmpty(tag.JoinedPerformers) ? Artist : tag.JoinedPerformers, maxLength));
                }
                else
                {
                    result.AppendLine(limitLength(Artist, maxLength));
                }

                if (!string.IsNullOrEmpty(Album))
                {
                    if (withLabel)
                    {
                        result.Append("Album:\t");
                    }

                    result.AppendLine(limitLength(Album, maxLength));
                }

                if (HasTag)
                {
                    if (!string.IsNullOrEmpty(Genre))
                    {
                        if (withLabel)
                            result.Append("Genre:\t");

                        result.AppendLine(limitLength(Genre, maxLength));
                    }

                    // Reads the field already filled by parseInfo, so a year of 0 (unknown) is
                    // left out.
                    if (year > 0) {
                        if (withLabel)
                            result.Append("Year:\t");

                        result.Append(Year);
                        result.AppendLine();
                    }

                    if (forceTag && Tag != null)
                    {
                        if (withLabel)
                            result.Append("Track:\t");

                        result.Append(tag.Track);

                        // The track count is appended as "/n" only when it is known, for example
                        // "3/12"; otherwise the track number stands alone.
                        if (tag.TrackCount > 0) {
                            result.Append("/");
                            result.Append(tag.TrackCount);
                        }

                        result.AppendLine();
                    }
                }

                if (withLabel)
                    result.Append("Duration:\t");

                result.AppendLine(Duration > 0 ? BaseHelper.FormatSecondsToHourMinSec(Duration) : "n/a");

                // Size, bitrate and format lines appear only for file- or URL-based records.
                // Reading FileSize here may start a disk read or a HEAD request.
                if (Clip == null) {
                    if (withLabel)
                        result.Append("Size:\t");

                    result.AppendLine(BaseHelper.FormatBytesToHRF(FileSize));

                    if (withLabel)
                        result.Append("Bitrate:\t");

                    if (Duration > 0) {
                        // The byte rate is divided by 125 to get kbit/s. Example: 4,915,200 bytes
                        // over 300 s gives 16384 B/s, and 16384 / 125 gives 131 kbit/s.
                        result.Append((int)(FileSize / Duration) / 125); //byte -> kbit / seconds
                        result.Append(" kbit/s");
                    } else  {
                        result.Append("n/a");
                    }

                    result.AppendLine();

                    if (withLabel)
                        result.Append("Format:\t");

                    result.Append((AudioFormat)Format);
                    result.AppendLine();
                }

                if (withLabel)
                    result.Append("File:\t");

                // Name comes last, including its extension for local files, and is shortened like
                // the other text lines.
                result.AppendLine(limitLength(Name, maxLength));
                
                return result.ToString();
            }

            return string.Empty;
        }

        /// <summary>Collects labels of the available music info.</summary>
        /// <param name="forceTag">Parse the Tag on forced load (default: true, optional).</param>
        /// <returns>Music info labels as a string with line breaks or empty string if the audio file is invalid.</returns>
        public string MusicInfoLabels(bool forceTag = true)
        {
            // Uses the same conditions as MusicInfo, so each label here lines up with the value
            // line MusicInfo would write, for example in a two-column display.
            if (!string.IsNullOrEmpty(FilePath) && (!isLocalFile || File.Exists(FilePath)) || Clip != null)
            {
                var result = new StringBuilder();
                result.Append("Title:");
                result.AppendLine();
                result.Append("Artist:");
                result.AppendLine();

                // parseInfo is not called up front here. Album, Genre and Year are filled by their
                // getters only when still unparsed.
                if (!string.IsNullOrEmpty(Album))
                {
                    result.Append("Album:");
                    result.AppendLine();
                }

                if (HasTag)
                {
                    if (!string.IsNullOrEmpty(Genre))
                    {
                        result.Append("Genre:");
                        result.AppendLine();
                    }

                    if (year > 0)
                    {
                        result.Append("Year:");
                        result.AppendLine();
                    }

                    // Reading Tag can load the tag, just as it does in MusicInfo.
                    if (forceTag && Tag != null)
                    {
                        result.Append("Track:");
                        result.AppendLine();
                    }
                }

                result.Append("Duration:");
                result.AppendLine();

                if (Clip == null) {
                    result.Append("Size:");
                    result.AppendLine();
                    result.Append("Bitrate:");
                    result.AppendLine();
                    result.Append("Format:");
                    result.AppendLine();
                }

                result.Append("File:");
                result.AppendLine();

                return result.ToString();
            }

            return string.Empty;
        }

        /// <summary>Short representation of this object as single line.</summary>
        /// <returns>Short representation of this object as single line.</returns>
        public string ToShortString()
        {
            // Unlike ToString, this goes through the getters, so building the text can parse the
            // name, load the tag or estimate the duration.
            var result = new StringBuilder();
            
            result.Append("Title='");
            result.Append(Title);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            
            result.Append("Artist='");
            result.Append(Artist);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            
            result.Append("Album='");
            result.Append(Album);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            
            result.Append("Genre='");
            result.Append(Genre);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            
            result.Append("Year='");
            result.Append(Year);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            
            result.Append("Duration='");
            result.Append(Duration);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            // Tests the field so that printing does not itself start a file-size read; the line is
            // left out until a size is known.
            if (fileSize > 0)
            {
                result.Append("FileSize='");
                result.Append(FileSize);
                result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            }

            result.Append("HasTag='");
            result.Append(HasTag);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            // The Tag line appears only when a tag was already loaded. Reading the property
            // afterwards returns that same tag, or triggers a load for a local tagged file whose
            // tag has not been loaded yet.
            if (tag != null)
            {
                result.Append("Tag='");
                result.Append(Tag);
                result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            }

            result.Append("Format='");
            result.Append(Format);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("FilePath='");
            result.Append(FilePath);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Clip='");
            result.Append(Clip);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Name='");
            result.Append(Name);

            return result.ToString();
        }

        /// <summary>Parses the filename for info (Title, Artist, Album, Genre(s) and Year).</summary>
        private void parseInfo()
        {
            // Every field is reset first, so a call always starts from a clean state and leaves
            // nothing null. Year becomes 0, which also marks it as parsed.
            title = string.Empty;
            artist = string.Empty;
            album = string.Empty;
            genre = string.Empty;
            year = 0;

            if (!string.IsNullOrEmpty(Name))
            {
                // Example: "Album_Name-1999-Some_Artist-My_Song.mp3" splits into four parts,
                // giving album "Album Name", artist "Some Artist" and title "My Song". The year
                // part is not read.
                string[] split = Name.Split(splitChar);

                if (split.Length > 3)
                {
                    //album - dyear - artist - title
                    album = (split[0].Replace('_', ' ').Trim()).CTToTitleCase();
                    artist = (split[2].Replace('_', ' ').Trim()).CTToTitleCase();
                    // The title ends at the first '.' only when that dot is past index 0. A name
                    // such as ".hidden" is therefore kept whole.
                    int pos = split[split.Length - 1].IndexOf('.') > 0 ? split[split.Length - 1].IndexOf('.') : split[split.Length - 1].Length;
                    title = (split[split.Length - 1].Substring(0, pos).Replace('_', ' ').Trim()).CTToTitleCase();
                }
                else
                {
                    switch (split.Length)
                    {
                        case 3:
                            //dyear - artist - title
                            artist = (split[1].Replace('_', ' ').Trim()).CTToTitleCase();
                            int pos3 = split[split.Length - 1].IndexOf('.') > 0 ? split[split.Length - 1].IndexOf('.') : split[split.Length - 1].Length;
                            title = (split[split.Length - 1].Substring(0, pos3).Replace('_', ' ').Trim()).CTToTitleCase();
                            break;
                        case 2:
                            //artist - title
                            artist = (split[0].Replace('_', ' ').Trim()).CTToTitleCase();
                            int pos2 = split[1].IndexOf('.') > 0 ? split[1].IndexOf('.') : split[1].Length;
                            title = (split[1].Substring(0, pos2).Replace('_', ' ').Trim()).CTToTitleCase();
                            break;
                        case 1:
                            //title
                            int pos1 = split[0].IndexOf('.') > 0 ? split[0].IndexOf('.') : split[0].Length;
                            title = (split[0].Substring(0, pos1).Replace('_', ' ').Trim()).CTToTitleCase();
                            break;
                        default:
                            Debug.LogError("Could not split: " + Name);
                            break;
                    }
                }
            }

            // Tag data overrides the file-name values only for file-based records, and only once
            // loadTag has filled the field. Album, genre and year are always replaced, even with
            // empty values or 0, while title and artist are replaced only when the tag value is
            // non-empty.
            if (Clip == null && HasTag && tag != null)
            {
                if (!string.IsNullOrEmpty(tag.Title))
                {
                    title = tag.Title;
                }

                if (!string.IsNullOrEmpty(tag.FirstPerformer))
                {
                    artist = tag.FirstPerformer;
                }
                
                album = string.IsNullOrEmpty(tag.Album) ? string.Empty : tag.Album;
                genre = string.IsNullOrEmpty(tag.FirstGenre) ? string.Empty : tag.FirstGenre;
                year = (int)tag.Year;
            }
        }

        private void parseSpotifyUrl()
        {
            // Spaces become '+'. Example: artist "Some Artist" and title "My Song" give
            // "spotify:search:Some+Artist+My+Song".
            spotifyUrl = "spotify:search:" + Artist.Replace(' ', '+') + "+" + Title.Replace(' ', '+');
        }

        private void parseLyricsUrl()
        {
            // Both parts are lowercased and stripped of everything but letters and digits.
            // Example: "The Some-Band!" becomes "thesomeband".
            string artistUrl = lyricsRegex.Replace(Artist.ToLower(), string.Empty);
            string titleUrl = lyricsRegex.Replace(Title.ToLower(), string.Empty);

            // A leading "the" is removed from the squashed artist, so "thesomeband" becomes
            // "somebandd" minus the prefix, that is, "someband".
            if (artistUrl.StartsWith("the"))
            {
                artistUrl = artistUrl.Substring(3);
            }

            lyricsUrl = "https://azlyrics.com/lyrics/" + artistUrl + "/" + titleUrl + ".html";
        }

        /// <summary>
        /// These three checks are based only on the extension-derived Format, not on the file's
        /// contents, and together they make up HasTag.
        /// </summary>
        private bool hasID3Tag => Format == AudioFormat.MP3;

        private bool hasXiphComment => Format == AudioFormat.OGG;

        private bool hasAiffTag => Format == AudioFormat.AIFF;

        /// <summary>Reads the file size.</summary>
        private void readFileSize()
        {
            // isFileSizeLoaded is only set inside this branch; the re-entry guard is cleared after it.
            if (Clip == null && !string.IsNullOrEmpty(Url))
            {
                try
                {
                    if (!isLocalFile)
                    {
                        // This assigns a process-wide static, so the callback applies to every
                        // later web request in the application, not just this one.
                        ServicePointManager.ServerCertificateValidationCallback = BaseHelper.RemoteCertificateValidationCallback;

                        // GetResponse blocks until the HEAD reply arrives, so the first FileSize
                        // get on a URL waits on the network.
                        WebRequest req = WebRequest.Create(Url);
                        req.Method = "HEAD";

                        using (WebResponse response = req.GetResponse())
                        {
                            // When the header is missing or not numeric, TryParse leaves fileSize
                            // at 0.
                            if (!long.TryParse(response.Headers.Get("Content-Length"), out fileSize))
                                Debug.LogWarning("Could not read file size!");
                        }
                    }
                    else
                    {
                        fileSize = new FileInfo(FilePath).Length;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"Could not read file size: {ex}");
                }

                // Name and tag-based fields are parsed again once the size is known. Any values
                // set earlier through the setters are overwritten.
                parseInfo();

                isFileSizeLoaded = true;
            }

            loadingFileSize = false;
        }

        private void loadTag()
        {
            if (hasID3Tag)
            {
                try
                {
                    // ID3v2 is tried first. The ID3v1 read runs only if the first read throws.
                    tag = new Crosstales.TagLib.Mpeg.AudioFile(FilePath).GetTag(TagTypes.Id3v2);
                }
                catch (Exception)
                {
                    try
                    {
                        tag = new Crosstales.TagLib.Mpeg.AudioFile(FilePath).GetTag(TagTypes.Id3v1);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning($"Could not read ID3v1: {ex}");
                    }
                }
            }
            else if (hasXiphComment)
            {
                try
                {
                    tag = new Crosstales.TagLib.Ogg.File(FilePath).GetTag(TagTypes.Xiph);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"Could not read XiphComment: {ex}");
                }
            }
            else if (hasAiffTag)
            {
                try
                {
                    // For AIFF, all tag types are requested through TagTypes.AllTags.
                    tag = new Crosstales.TagLib.Aiff.File(FilePath).GetTag(TagTypes.AllTags);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"Could not read Aiff: {ex}");
                }
            }

            // Parsing runs after the load so that a tag read here overrides the values taken from
            // the file name.
            parseInfo();

            loadingTag = false;
            // This flag is set whether or not a tag was found, so no later access tries to read
            // the file again.
            isTagLoaded = true;
        }

        /// <summary>Limits a string to a max. length with '...' at the end.</summary>
        /// <param name="text">Text to limit.</param>
        /// <param name="maxLength">Max length of the text (0 = deactivated).</param>
        /// <returns>Length limited string.</returns>
        private static string limitLength(string text, int maxLength)
        {
            // A maxLength of 0 or less disables the limit, and null or empty text is returned
            // unchanged.
            if (!string.IsNullOrEmpty(text) && maxLength > 0 && text.Length > maxLength)
            {
                // Keeps maxLength - 1 characters and appends "...". Example: "Hello World" with a
                // limit of 5 gives "Hell...", which is 7 characters long.
                return text.Substring(0, maxLength - 1) + "...";
            }

            return text;
        }

        /// <summary>Long representation of this object.</summary>
        /// <returns>Long representation of this object.</returns>
        public override string ToString()
        {
            // Reads only the backing fields, so nothing loads here. Unparsed values show as empty,
            // and year may show -1. The HasTag and has... lines still check Format from the path.
            var result = new StringBuilder();

            result.Append(GetType().Name);

            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_START);

            result.Append("FilePath='");
            result.Append(FilePath);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            
            result.Append("Name='");
            result.Append(name);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Title='");
            result.Append(title);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Artist='");
            result.Append(artist);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Album='");
            result.Append(album);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Genre='");
            result.Append(genre);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Year='");
            result.Append(year);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            if (fileSize > 0) {
                result.Append("FileSize='");
                result.Append(fileSize);
                result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            }

            result.Append("HasTag='");
            result.Append(HasTag);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("HasID3Tag='");
            result.Append(hasID3Tag);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            
            result.Append("HasXiphComment='");
            result.Append(hasXiphComment);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            
            result.Append("HasAiffTag='");
            result.Append(hasAiffTag);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            if (tag != null)
            {
                result.Append("Tag='");
                result.Append(tag);
                result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);
            }

            result.Append("Format='");
            result.Append(format);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("SpotifyUrl='");
            result.Append(spotifyUrl);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER_END);

            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_END);

            return result.ToString();
        }

        #endregion
    } // Record
}
