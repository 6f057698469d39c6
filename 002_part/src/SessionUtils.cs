/*
 * Two static helpers. One turns a number of seconds into readable text; the other checks a timed
 * script text and returns its total duration, or -1 when any line breaks the format.
 */
using System;

using UnityEngine;
using System.Text.RegularExpressions;

public class SessionUtils {

	/// <summary>
	/// Joins the non-zero day, hour, minute and second parts with commas, using singular or plural
	/// units. Fractions of a second are dropped, and 0 gives an empty string. For example, 3725
	/// gives "1 hour, 2 minutes, 5 seconds" and 3605 gives "1 hour, 5 seconds".
	/// </summary>
	public static String getLengthFormatted (float Length){
        String result = "";
        System.TimeSpan t = TimeSpan.FromSeconds(Length);

        
        if (t.Days>0) {
            result = result + t.Days + ((t.Days == 1) ? " day" : " days");
        }

        if (t.Hours > 0)
        {
            if (result.Length > 0)
            {
                result = result + ", ";
            }
            result = result + t.Hours + ((t.Hours == 1) ? " hour" : " hours");
        }

        if (t.Minutes > 0)
        {
            if (result.Length > 0)
            {
                result = result + ", ";
            }
            result = result + t.Minutes + ((t.Minutes==1) ? " minute" : " minutes");
        }
        if (t.Seconds > 0)
        {
            if (result.Length > 0)
            {
                result = result + ", ";
            }
            result = result + t.Seconds + ((t.Seconds == 1) ? " second" : " seconds");
        }

        return result;
	}

    /// <summary>
    /// Each non-empty line must read "offset|length|text" with unsigned decimal numbers, an offset
    /// not before the previous line's end, and non-empty text. The result is the last line's end.
    /// For example, "0|5|Hi" then "5|3|Yo" gives 8, while a second line at offset 4 overlaps the
    /// end at 5 and gives -1.
    /// </summary>
    public static float MeasureTextScript(String ScriptingInput) {
        String WorkingInput = ScriptingInput;
        if (string.IsNullOrEmpty(WorkingInput))
        {
            return -1;
        }
        string[] WorkingLines = Regex.Split(WorkingInput, "\r\n|\r|\n");

        double Offset = 0;
        double Length = 0;

        for (int i = 0; i < WorkingLines.Length; i++)
        {
            String currentLine = WorkingLines[i];
            if (!String.IsNullOrEmpty(currentLine))
            {
                String[] splitLine = currentLine.Split('|');
                if (splitLine.Length != 3)
                {
                    return -1;
                }

                double NewOffset = Offset+Length;
                bool okOffset = double.TryParse(splitLine[0].Trim(), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo, out Offset);
                bool okLength = double.TryParse(splitLine[1].Trim(), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo, out Length);
                string LineStr = splitLine[2].TrimStart();

                if (!okOffset) { return -1; }
                if (!okLength) { return -1; }
                if(NewOffset > Offset) { return -1; }
                
                if (String.IsNullOrEmpty(LineStr)) { return -1;  }

            }

        }
        return (float)(Offset+Length);
    }

}
