/*
 * Shows the fader's FadeTime in a text every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Crosstales.DJ.Tool;

namespace Crosstales.DJ.Demo
{
   /// <summary>Demo GUI for the RecordFader in Examples.</summary>
   [HelpURL("https://docs.example/DJ/api/class_d_j_1_1_demo_1_1_g_u_i_record_fader.html")]
   public class GUIRecordFader : MonoBehaviour
   {
      #region Variables

      public RecordFader Fader;

      public Text FaderText;

      #endregion


      #region MonoBehaviour methods

      public void Update()
      {
         if (FaderText != null && Fader != null)
         {
            // Below 2 the fade counts as off; otherwise it shows one optional decimal, so 3.5
            // shows as 3.5 and 4 shows as 4.
            FaderText.text = "Fade Time: " + (Fader.FadeTime >= 2 ? Fader.FadeTime.ToString("#.#") : "off");
         }
      }

      #endregion
   }
}
