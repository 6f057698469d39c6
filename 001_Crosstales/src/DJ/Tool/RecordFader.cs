using UnityEngine;
using Crosstales.DJ.Model;

namespace Crosstales.DJ.Tool
{
   /// <summary>Fades the volume of a player in at the start and out before the end of each record.</summary>
   public class RecordFader : MonoBehaviour
   {
      #region Variables

      /// <summary>Player to fade.</summary>
      [Tooltip("Player to fade.")]
      public BasePlayer Player;

      /// <summary>Fade time in seconds; under 2 seconds fading is off (default: 5).</summary>
      [Tooltip("Fade time in seconds; under 2 seconds fading is off (default: 5).")]
      public float FadeTime = 5f;

      /// <summary>True while the volume is set by this fader, so it is set back to full once fading is off.</summary>
      private bool fading;

      #endregion


      #region Properties

      /// <summary>Fading is on for fade times of 2 seconds and more.</summary>
      private bool isFading
      {
         get { return FadeTime >= 2f; }
      }

      #endregion


      #region MonoBehaviour methods

      public void OnEnable()
      {
         if (Player != null)
         {
            Player.OnAudioStart += onAudioStart;
         }
      }

      public void OnDisable()
      {
         if (Player != null)
         {
            Player.OnAudioStart -= onAudioStart;
         }
      }

      /// <summary>
      /// The volume is the smaller of the fade-in (elapsed / fade time) and the fade-out
      /// (remaining / fade time), at most 1.
      /// </summary>
      public void Update()
      {
         if (Player == null)
         {
            return;
         }

         if (isFading)
         {
            if (Player.isAudioPlaying && Player.Duration > 0f)
            {
               float elapsed = Player.Elapsed;
               float remaining = Player.Duration - elapsed;

               Player.Volume = Mathf.Clamp01(Mathf.Min(elapsed, remaining) / FadeTime);
               fading = true;
            }
         }
         else if (fading)
         {
            Player.Volume = 1f;
            fading = false;
         }
      }

      #endregion


      #region Callback methods

      /// <summary>A record starts silent, before its first samples are heard.</summary>
      private void onAudioStart(Record record)
      {
         if (isFading)
         {
            Player.Volume = 0f;
            fading = true;
         }
      }

      #endregion
   }
}
