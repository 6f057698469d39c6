/*
 * Each frame, writes the cross fader's position into a text label as a percentage, and skips the
 * update while either reference is unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using Crosstales.DJ.Tool;

namespace Crosstales.DJ.Demo
{
    /// <summary>Unity GUI for the CrossFader.</summary>
    [HelpURL("https://docs.example/DJ/api/class_crosstales_1_1_d_j_1_1_demo_1_1_g_u_i_cross_fader.html")]
    public class GUICrossFader : MonoBehaviour
    {
        #region Variables

        public CrossFader Fader;

        public Text FaderText;

        #endregion


        #region MonoBehaviour methods

        public void Update()
        {
            if (FaderText != null && Fader != null)
            {
                // The "P" format multiplies by 100 and uses the current culture, so a position of
                // 0.5 shows as about 50.00 %.
                FaderText.text = "Cross fader: " + Fader.FaderPosition.ToString("P");
            }
        }

        #endregion

    }
}
