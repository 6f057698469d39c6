/*
 * Holds one serializable playlist entry: a path, a title and a length in whole seconds. Record has
 * a constructor that takes this entry, copying Length into Duration and Title into its title.
 */
using System;
using System.Text;

namespace Crosstales.DJ.Model
{
    /// <summary>PLS entry.</summary>
    [Serializable]
    public class PLSEntry
    {
        #region Variables

        /// <summary>File path of the audio file.</summary>
        public string FilePath;

        /// <summary>Title of the playlist entry.</summary>
        public string Title;

        /// <summary>Length of the playlist entry (in seconds).</summary>
        public int Length;

        #endregion


        #region Overriden methods

        /// <summary>
        /// Builds the type name followed by the three fields, each opened with a quoted label and
        /// closed by the shared delimiter constants. Length is appended as a plain integer, and
        /// null strings add nothing between the quotes.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();

            result.Append(GetType().Name);

            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_START);

            result.Append("FilePath='");
            result.Append(FilePath);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Title='");
            result.Append(Title);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER);

            result.Append("Length='");
            result.Append(Length);
            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_DELIMITER_END);

            result.Append(Crosstales.Common.Util.BaseConstants.TEXT_TOSTRING_END);

            return result.ToString();
        }

        #endregion
    }
}
