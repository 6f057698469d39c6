using UnityEngine;

namespace Crosstales.UI
{
    /// <summary>Opens a connection to our social media profiles.</summary>
    public class Social : MonoBehaviour
    {
        #region Public methods

        /// <summary>Opens our Facebook profile in a browser.</summary>
        public void Facebook()
        {
            // Parameterless public methods, so they can be set as button OnClick targets in the
            // inspector; each opens a fixed page through Application.OpenURL.
            Application.OpenURL("https://www.facebook.com/samplestudio/");
        }

        /// <summary>Opens our Twitter profile in a browser.</summary>
        public void Twitter()
        {
            Application.OpenURL("https://twitter.com/samplestudio");
        }

        /// <summary>Opens our Linkedin profile in a browser.</summary>
        public void LinkedIn()
        {
            Application.OpenURL("https://www.linkedin.com/company/samplestudio");
        }

        /// <summary>Opens our Youtube profile in a browser.</summary>
        public void Youtube()
        {
            Application.OpenURL("https://www.youtube.com/c/samplestudio");
        }

        /// <summary>Opens our Discord profile in a browser.</summary>
        public void Discord()
        {
            Application.OpenURL("https://discord.gg/INVITE_CODE");
        }

        #endregion
    }
}
