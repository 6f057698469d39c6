/*
 * Connects a Turntable that plays a single Record to demo UI widgets. Awake sets the stopped view
 * with Play already enabled, and the record's path is set through SetFilepath. OnEnable subscribes
 * to playback, buffering and error events. The callbacks swap Play against Stop and Pause, tint
 * MainImage while playing, and fill the tag area once buffering ends. Update polls position and
 * timing only while audio plays.
 */
using UnityEngine;
using UnityEngine.UI;
using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Util;

namespace Crosstales.DJ.Demo
{
   /// <summary>GUI access for 'Turntable'.</summary>
   [HelpURL("https://docs.example/DJ/api/class_d_j_1_1_demo_1_1_g_u_i_play_record.html")]
   public class GUIPlaySingleFile : MonoBehaviour
   {
      #region Variables

      /// <summary>'Turntable' from the scene.</summary>
      [Header("Settings")] [Tooltip("'Turntable' from the scene.")] public Turntable Player;

      /// <summary>Show extra details like playlist time and size. This is a time-costly operation (default: true).</summary>
      [Tooltip("Show extra details like playlist time and size. This is a time-costly operation (default: true).")] public bool ShowDetails = true;

      /// <summary>Limit row length for music info.</summary>
      [Tooltip("Limit row length for music info.")] public int RowLength;

      /// <summary>The color for the Play-mode.</summary>
      [Tooltip("The color for the Play-mode.")] public Color32 PlayColor = new Color32(0, 255, 0, 64); //green

      [Header("UI Objects")] public Button PlayButton;
      public Button StopButton;
      public Button PauseButton;

      public Image MainImage;

      public Slider Position;

      public Text TagAreaDesc;
      public Text TagArea;

      public Text TurntableAreaDesc;
      public Text TurntableArea;

      public Text ErrorText;

      /// <summary>
      /// MainImage color saved in Awake and put back by onPlaybackEnd once playback stops.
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
            // Play is enabled from the start; no handler in this class changes its interactable
            // state afterwards.
            PlayButton.interactable = true;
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
            // Four labels, one per line, aligned with the four values Update writes into
            // TurntableArea.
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

         // Applies the stopped state through the end handler; its record argument is unused, so
         // null is accepted.
         onPlaybackEnd(null);
      }

      public void Update()
      {
         if (Player != null && Player.isAudioPlaying)
         {
            if (Position != null)
            {
               Position.value = Player.Position;
            }

            if (TurntableArea != null)
            {
               // E.g. Position 0.5, Duration 240 and Elapsed 120 give 50.0%, then 240, 120 and 120
               // seconds, each shown as hours, minutes and seconds.
               TurntableArea.text = Player.Position.ToString("#0.0%") + System.Environment.NewLine + BaseHelper.FormatSecondsToHourMinSec(Player.Duration) + System.Environment.NewLine + BaseHelper.FormatSecondsToHourMinSec(Player.Elapsed) + System.Environment.NewLine + BaseHelper.FormatSecondsToHourMinSec((Player.Duration - Player.Elapsed));
            }
         }
      }

      public void OnEnable()
      {
         if (Player != null)
         {
            // These subscriptions mirror the removals in OnDisable; keep both in step so that
            // re-enabling does not add handlers twice.
            Player.OnPlaybackStart += onPlaybackStart;
            Player.OnPlaybackEnd += onPlaybackEnd;
            Player.OnBufferingProgressUpdate += onBufferingProgressUpdate;
            Player.OnBufferingEnd += onOnBufferingEnd;
            Player.OnErrorInfo += onErrorInfo;
         }
      }

      public void OnDisable()
      {
         if (Player != null)
         {
            Player.OnPlaybackStart -= onPlaybackStart;
            Player.OnPlaybackEnd -= onPlaybackEnd;
            Player.OnBufferingProgressUpdate -= onBufferingProgressUpdate;
            Player.OnBufferingEnd -= onOnBufferingEnd;
            Player.OnErrorInfo -= onErrorInfo;
         }
      }

      #endregion


      #region Public methods

      public void SetFilepath(string path)
      {
         if (Player != null)
         {
            // The path is passed through ValidateFile before it is stored on the turntable's
            // Record.
            Player.Record.FilePath = path.ValidateFile();
         }
      }

      public void OpenSpotifyUrl()
      {
         if (Player != null)
         {
            // Uses CurrentRecord, so it relies on the turntable having a current record.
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

      #endregion


      #region Callback methods

      private void onPlaybackStart(Record record)
      {
         if (MainImage != null)
         {
            // PlayColor defaults to a semi-transparent green, with alpha 64 of 255.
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
      /// Idle look: the saved color comes back, Play is shown, Stop and Pause are hidden, and the
      /// tag text is reset to stopped.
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
            // The fraction is shown without decimals: 0.75 becomes 75% after the buffer prefix.
            TagAreaDesc.text = Constants.TEXT_BUFFER + progress.ToString("0%");
         }
      }

      private void onOnBufferingEnd(Record record)
      {
         // Music info is filled when buffering ends, from Player.CurrentRecord rather than the
         // passed record; the label text set below lines up with it row by row.
         if (TagArea != null)
         {
            TagArea.text = Player.CurrentRecord.MusicInfo(true, false, RowLength);
         }

         if (TagAreaDesc != null)
         {
            TagAreaDesc.text = Player.CurrentRecord.MusicInfoLabels();
         }
      }

      /// <summary>
      /// Shows the error and resets the tag area to stopped, leaving the buttons and tint
      /// unchanged.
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

      #endregion
   }
}
