/*
 * Connects a SimplePlayer to demo UI widgets and keeps them in step with playback. Awake puts the
 * view into its stopped state with Play, Next and Previous disabled, and OnEnable subscribes to
 * the player's events. The callbacks swap Play against Stop and Pause, tint MainImage during
 * playback, show buffering progress, tag info and errors, and enable navigation once records
 * arrive. Update polls position and timing only while audio plays. setPlaylistArea shows the
 * record count against the set total whenever the records, the filter or the details switch
 * change.
 */
using UnityEngine;
using UnityEngine.UI;
using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Util;

namespace Crosstales.DJ.Demo
{
   /// <summary>GUI access for 'SimplePlayer'.</summary>
   [HelpURL("https://docs.example/DJ/api/class_d_j_1_1_demo_1_1_g_u_i_play_record.html")]
   public class GUIPlayRecord : MonoBehaviour
   {
      #region Variables

      /// <summary>'SimplePlayer' from the scene.</summary>
      [Header("Settings")] [Tooltip("'SimplePlayer' from the scene.")] public SimplePlayer Player;

      /// <summary>Show extra details like playlist time and size. This is a time-costly operation (default: true).</summary>
      [Tooltip("Show extra details like playlist time and size. This is a time-costly operation (default: true).")] public bool ShowDetails = true;
      /// <summary>
      /// Setting through this property redraws the playlist area at once; assigning ShowDetails
      /// directly only takes effect at the next records or filter change.
      /// </summary>
      public bool isShowDetails { get { return ShowDetails; } set { ShowDetails = value; setPlaylistArea(); } }

      /// <summary>Limit row length for music info.</summary>
      [Tooltip("Limit row length for music info.")] public int RowLength;

      /// <summary>The color for the Play-mode.</summary>
      [Tooltip("The color for the Play-mode.")] public Color32 PlayColor = new Color32(0, 255, 0, 64); //green

      [Header("UI Objects")] public Button NextButton;
      public Button PreviousButton;
      public Button PlayButton;
      public Button StopButton;
      public Button PauseButton;

      public Image MainImage;

      public Slider Position;

      public Text TagAreaDesc;
      public Text TagArea;

      public Text TurntableAreaDesc;
      public Text TurntableArea;

      public Text PlaylistAreaDesc;
      public Text PlaylistArea;

      public Text ErrorText;

      /// <summary>
      /// Original MainImage color, captured in Awake and restored by onPlaybackEnd after the
      /// PlayColor tint.
      /// </summary>
      private Color32 color;

      #endregion


      #region MonoBehaviour methods

      public void Awake()
      {
         if (MainImage != null)
         {
            color = MainImage.color;
         }

         if (PlayButton != null)
         {
            // Play and the navigation buttons stay disabled until onRecordsChange fires.
            PlayButton.interactable = false;
         }

         if (NextButton != null)
         {
            NextButton.interactable = false;
         }

         if (PreviousButton != null)
         {
            PreviousButton.interactable = false;
         }

         if (StopButton != null)
         {
            StopButton.gameObject.SetActive(false);
         }

         if (PauseButton != null)
         {
            PauseButton.gameObject.SetActive(false);
         }

         if (TagAreaDesc != null)
         {
            TagAreaDesc.text = Constants.TEXT_STOPPED;
         }

         if (TagArea != null)
         {
            TagArea.text = string.Empty;
         }

         if (TurntableAreaDesc != null)
         {
            // The labels are one per line so they align row by row with the four values Update
            // writes into TurntableArea.
            TurntableAreaDesc.text = "Position:" + System.Environment.NewLine + "Duration:" + System.Environment.NewLine + "Elapsed:" + System.Environment.NewLine + "Remaining:";
         }

         if (TurntableArea != null)
         {
            TurntableArea.text = string.Empty;
         }

         if (Player != null)
         {
            if (ErrorText != null)
            {
               ErrorText.text = string.Empty;
            }
         }
         else
         {
            Debug.LogError("'Player' is null!");
            if (ErrorText != null)
            {
               ErrorText.text = "'Player' is null!";
            }
         }

         // Reuses the stopped-state handler to set the buttons, tint and tag text; passing null is
         // fine because the handler never reads its record.
         onPlaybackEnd(null);
      }

      public void Update()
      {
         if (Player != null && Player.isAudioPlaying)
         {
            if (Position != null)
            {
               // Position is treated as a fraction: the percent format below turns 0.256 into
               // 25.6%.
               Position.value = Player.Position;
            }

            if (TurntableArea != null)
            {
               // Remaining is computed here as Duration minus Elapsed, e.g. 200 − 50 = 150
               // seconds, and each value is formatted as hours, minutes and seconds.
               TurntableArea.text = Player.Position.ToString("#0.0%") + System.Environment.NewLine + BaseHelper.FormatSecondsToHourMinSec(Player.Duration) + System.Environment.NewLine + BaseHelper.FormatSecondsToHourMinSec(Player.Elapsed) + System.Environment.NewLine + BaseHelper.FormatSecondsToHourMinSec((Player.Duration - Player.Elapsed));
            }
         }
      }

      public void OnEnable()
      {
         if (Player != null)
         {
            // Each subscription here has a matching removal in OnDisable. Both lists must change
            // together, or a disabled GUI keeps receiving player callbacks or a handler is added
            // twice on re-enable.
            Player.OnPlaybackStart += onPlaybackStart;
            Player.OnPlaybackEnd += onPlaybackEnd;
            Player.OnBufferingProgressUpdate += onBufferingProgressUpdate;
            Player.OnErrorInfo += onErrorInfo;
            Player.OnRecordsChange += onRecordsChange;
            Player.OnRecordChange += onRecordChange;
            Player.OnFilterChange += onFilterChange;
         }
      }

      public void OnDisable()
      {
         if (Player != null)
         {
            Player.OnPlaybackStart -= onPlaybackStart;
            Player.OnPlaybackEnd -= onPlaybackEnd;
            Player.OnBufferingProgressUpdate -= onBufferingProgressUpdate;
            Player.OnErrorInfo -= onErrorInfo;
            Player.OnRecordsChange -= onRecordsChange;
            Player.OnRecordChange -= onRecordChange;
            Player.OnFilterChange -= onFilterChange;
         }
      }

      #endregion


      #region Public methods

      public void OpenSpotifyUrl()
      {
         if (Player != null)
         {
            // Reads Player.CurrentRecord, so a record must be current when the button is used.
            Application.OpenURL(Player.CurrentRecord.SpotifyUrl);
         }
      }

      public void OpenLyricsUrl()
      {
         if (Player != null)
         {
            Application.OpenURL(Player.CurrentRecord.LyricsUrl);
         }
      }

      public void FilterTitle(string filter)
      {
         if (Player != null)
         {
            // Filter writes go straight to the player's filter object; the playlist text is
            // redrawn by onFilterChange, not here.
            Player.Filter.Title = filter;
         }
      }

      public void FilterArtist(string filter)
      {
         if (Player != null)
         {
            Player.Filter.Artist = filter;
         }
      }

      public void FilterAlbum(string filter)
      {
         if (Player != null)
         {
            Player.Filter.Album = filter;
         }
      }

      public void FilterGenre(string filter)
      {
         if (Player != null)
         {
            Player.Filter.Genres = filter;
         }
      }

      #endregion


      #region Callback methods

      private void onPlaybackStart(Record record)
      {
         if (MainImage != null)
         {
            MainImage.color = PlayColor;
         }

         if (PlayButton != null)
         {
            PlayButton.gameObject.SetActive(false);
         }

         if (StopButton != null)
         {
            StopButton.gameObject.SetActive(true);
         }

         if (PauseButton != null)
         {
            PauseButton.gameObject.SetActive(true);
         }

         if (ErrorText != null)
         {
            ErrorText.text = string.Empty;
         }
      }

      /// <summary>
      /// Restores the idle look: the saved color, Play shown, Stop and Pause hidden, and the tag
      /// area reset to the stopped text.
      /// </summary>
      private void onPlaybackEnd(Record record)
      {
         if (MainImage != null)
         {
            MainImage.color = color;
         }

         if (PlayButton != null)
         {
            PlayButton.gameObject.SetActive(true);
         }

         if (StopButton != null)
         {
            StopButton.gameObject.SetActive(false);
         }

         if (PauseButton != null)
         {
            PauseButton.gameObject.SetActive(false);
         }

         if (TagArea != null)
         {
            TagArea.text = string.Empty;
         }

         if (TagAreaDesc != null)
         {
            TagAreaDesc.text = Constants.TEXT_STOPPED;
         }
      }

      private void onBufferingProgressUpdate(Record record, float progress)
      {
         if (TagAreaDesc != null)
         {
            // Progress is formatted without decimals, so 0.42 shows as 42% after the buffer
            // prefix.
            TagAreaDesc.text = Constants.TEXT_BUFFER + progress.ToString("0%");
         }
      }

      /// <summary>
      /// Resets the tag area to the stopped text and shows the message, but leaves the buttons and
      /// tint as they are.
      /// </summary>
      private void onErrorInfo(Record record, string info)
      {
         if (TagArea != null)
         {
            TagArea.text = string.Empty;
         }

         if (TagAreaDesc != null)
         {
            TagAreaDesc.text = Constants.TEXT_STOPPED;
         }

         if (ErrorText != null)
         {
            ErrorText.text = info;
         }
      }

      /// <summary>
      /// Any change to the record list makes Play, Next and Previous usable; the playlist summary
      /// is then redrawn.
      /// </summary>
      private void onRecordsChange()
      {
         if (NextButton != null)
         {
            NextButton.interactable = true;
         }

         if (PreviousButton != null)
         {
            PreviousButton.interactable = true;
         }

         if (PlayButton != null)
         {
            PlayButton.interactable = true;
         }

         Player.CountRecords();

         setPlaylistArea();
      }

      private void onRecordChange(Record record)
      {
         // Ignores the passed record and reads Player.CurrentRecord; TagAreaDesc gets the matching
         // labels so the two texts line up row by row.
         if (TagArea != null)
         {
            TagArea.text = Player.CurrentRecord.MusicInfo(true, false, RowLength);
         }

         if (TagAreaDesc != null)
         {
            TagAreaDesc.text = Player.CurrentRecord.MusicInfoLabels();
         }
      }

      private void onFilterChange()
      {
         setPlaylistArea();
      }

      #endregion


      #region Private methods

      private void setPlaylistArea()
      {
         if (PlaylistAreaDesc != null)
         {
            PlaylistAreaDesc.text = "Records:";

            if (ShowDetails)
            {
               PlaylistAreaDesc.text += System.Environment.NewLine + "Playtime:" + System.Environment.NewLine + "Size:";
            }
         }

         if (PlaylistArea != null)
         {
            // Shows the player's record count against the size of its whole set, e.g. 12 / 40.
            PlaylistArea.text = Player.CountRecords() + " / " + Player.Set.Records.Count;

            if (ShowDetails)
            {
               // With details on, two more rows compare the playtime and byte size of the player's
               // records with the set totals, matching the labels added above.
               PlaylistArea.text += System.Environment.NewLine + BaseHelper.FormatSecondsToHourMinSec(Player.PlaytimeRecords()) + " / " + BaseHelper.FormatSecondsToHourMinSec(Player.TotalPlaytime) +
                                    System.Environment.NewLine + BaseHelper.FormatBytesToHRF(Player.SizeRecords()) + " / " + BaseHelper.FormatBytesToHRF(Player.TotalSize);
            }
         }
      }

      #endregion
   }
}
