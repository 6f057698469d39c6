using UnityEngine;
using UnityEngine.SceneManagement;

namespace Crosstales.UI
{
    /// <summary>Static manager to load levels, open the manual.</summary>
    public class StaticManager : MonoBehaviour
    {
        #region Public methods

        /// <summary>Quits the player.</summary>
        public void Quit()
        {
            // Application.Quit has no effect in the Unity Editor.
            Application.Quit();
        }

        /// <summary>Opens the website in a browser.</summary>
        public void OpenCrosstales()
        {
            // Parameterless public methods, so they can be set as button OnClick targets in the
            // inspector.
            Application.OpenURL("https://www.samplestudio.example");
        }

        /// <summary>Opens the asset list in the Unity Asset Store.</summary>
        public void OpenAssetstore()
        {
            Application.OpenURL("https://assetstore.unity.com/lists/samplestudio-00000?aid=AFFILIATE_ID");
        }

        #endregion
    }
}
