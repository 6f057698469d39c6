using UnityEngine;
using UnityEngine.SceneManagement;

namespace Crosstales.DJ.Demo
{
    /// <summary>Simple scene switcher for all demos.</summary>
    [HelpURLAttribute("https://www.samplestudio.example/media/data/assets/DJ/api/class_crosstales_1_1_d_j_1_1_demo_1_1_scene_switcher.html")]
    public class SceneSwitcher : MonoBehaviour
    {
        #region Variables

        /// <summary>Index of the scene to switch to.</summary>
        public int Index = 0;

        #endregion


        #region Public methods

        /// <summary>Switch to a scene.</summary>
        public void Switch()
        {
            // Index is a Build Settings scene index; the load replaces the current scene, and this
            // object with it.
            SceneManager.LoadScene(Index);
        }

        #endregion
    }
}
