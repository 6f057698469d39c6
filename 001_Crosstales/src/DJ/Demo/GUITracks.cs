/*
 * Lists the player's Records as numbered TrackInfo lines whenever the records or the filter
 * change. It resizes the scroll content to fit, and cuts the list short with a warning once the
 * text grows past about 15500 characters.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Crosstales.DJ.Demo
{
   /// <summary>GUI for resulted tracks from a playlist.</summary>
   [HelpURL("https://docs.example/DJ/api/class_d_j_1_1_demo_1_1_g_u_i_tracks.html")]
   public class GUITracks : MonoBehaviour
   {
      #region Variables

      public SimplePlayer Player;

      public Text TracksText;

      public RectTransform ScrollContent;

      #endregion


      #region MonoBehaviour methods

      public void OnEnable()
      {
         if (Player != null)
         {
            Player.OnRecordsChange += onRecordsChange;
            Player.OnFilterChange += onFilterChange;
         }
      }

      public void OnDisable()
      {
         if (Player != null)
         {
            Player.OnRecordsChange -= onRecordsChange;
            Player.OnFilterChange -= onFilterChange;
         }
      }

      #endregion


      #region Callback methods

      private void onRecordsChange()
      {
         setText();
      }

      private void onFilterChange()
      {
         setText();
      }

      #endregion


      #region Private methods

      private void setText()
      {
         StringBuilder sb = new StringBuilder();
         bool resultShort = false;

         int length = 0;

         int count = 0;
         for (; count < Player.Records.Count; count++)
         {
            sb.Append(count + 1);
            sb.Append(") ");
            sb.AppendLine(Player.Records[count].TrackInfo);

            // Keeps the widest line so far plus 5 characters, e.g. a 40-character TrackInfo gives
            // 45.
            if (length < Player.Records[count].TrackInfo.Length + 5)
            {
               length = Player.Records[count].TrackInfo.Length + 5;
            }

            // The cut applies only while records remain, so a text that passes the limit on the
            // last record is kept whole and no warning is shown.
            if (sb.Length > 15500 && count < Player.Records.Count - 1)
            {
               resultShort = true;
               break;
            }
         }

         if (ScrollContent != null)
         {
            int fs = TracksText.fontSize;
            // Height is rows times (font size + 2.2) and width is characters times font size /
            // 2.5, e.g. fontSize 14 with 100 rows gives −1620, and 45 characters give 252.
            ScrollContent.offsetMin = new Vector2(0, -count * (fs + 2.2f));
            ScrollContent.offsetMax = new Vector2(length * (fs / 2.5f), 0);
         }

         if (resultShort)
         {
            sb.AppendLine();
            sb.Append("<color=#E57373>");
            sb.Append("Too many tracks to display in Unity UI. Result is shortened!");
            sb.AppendLine("</color>");
            Debug.LogWarning("Too many tracks to display in Unity UI. Result is shortened!");
         }

         TracksText.text = sb.ToString();
      }

      #endregion
   }
}
