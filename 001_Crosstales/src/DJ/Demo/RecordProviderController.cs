/*
 * Lets the folder of a RecordProviderPath be changed in the UI, either by a string passed to
 * SetPath or through a native folder dialog in SelectPath, and loads a saved DB file through
 * SelectDB. Whenever a new path reaches the provider, the button and input field are locked and
 * tinted with disabledColor. They stay locked until the provider raises OnRecordsChange or
 * OnErrorProvider, whose handlers restore the colors cached in Start. The subscriptions made in
 * OnEnable are removed again in OnDisable.
 */
using Crosstales.Common.Util;
using UnityEngine;
using UnityEngine.UI;
using Crosstales.FB;

namespace Crosstales.DJ.Demo
{
    /// <summary>Controller for the RecordProvider prefabs.</summary>
    [HelpURLAttribute("https://www.samplestudio.example/media/data/assets/DJ/api/class_crosstales_1_1_d_j_1_1_demo_1_1_record_provider_controller.html")]
    public class RecordProviderController : MonoBehaviour
    {
        #region Variables

        /// <summary>Holds the current RecordProvider.</summary>
        public Provider.RecordProviderPath Provider;

        /// <summary>Input filed for the website path.</summary>
        public InputField Path;

        /// <summary>UI button to un-/lock the path input field.</summary>
        public Button Button;

        /// <summary>Button text.</summary>
        public Text ButtonText;

        /// <summary>
        /// Tint for the button and input field while they are locked after a path change.
        /// </summary>
        private readonly Color disabledColor = new Color32(255, 183, 77, 255);
        /// <summary>
        /// Original colors, cached in Start and written back by the provider callbacks.
        /// </summary>
        private Color pathColor;
        private Color buttonColor;

        #endregion


        #region MonoBehaviour methods

        public void Start()
        {
            // All setup happens off web platforms only; on web the controls are left untouched and
            // only a warning is logged.
            if (!BaseHelper.isWebPlatform)
            {
                // Colors are read before anything is tinted, so the callbacks can later restore
                // the real originals.
                if (Button != null)
                {
                    buttonColor = Button.image.color;
                }

                if (Path != null)
                {
                    pathColor = Path.image.color;
                }

                if (Button != null)
                {
                    // The button is shown but not interactable; it unlocks only after the
                    // provider's first OnRecordsChange or OnErrorProvider.
                    Button.gameObject.SetActive(true);
                    Button.interactable = false;
                }

                if (ButtonText != null)
                {
                    // The button label shows the provider's current folder, and SelectPath keeps
                    // it in step after each change.
                    ButtonText.text = Provider.Path;
                }

                
                if (Path != null)
                {
                    Path.gameObject.SetActive(false);
                }
            }
            else
            {
                Debug.LogWarning("'RecordProviderController' is not supported for the current platform.");
            }
        }

        /// <summary>
        /// Paired with OnDisable, so each enable adds one subscription per event and the next
        /// disable removes it.
        /// </summary>
        public void OnEnable()
        {
            if (Provider != null)
            {
                Provider.OnRecordsChange += onRecordsChange;
                Provider.OnErrorProvider += onErrorProvider;
            }
        }

        public void OnDisable()
        {
            if (Provider != null)
            {
                Provider.OnRecordsChange -= onRecordsChange;
                Provider.OnErrorProvider -= onErrorProvider;
            }
        }

        #endregion


        #region Public methods

        /// <summary>Sets a new path.</summary>
        /// <param name="path">New path.</param>
        public void SetPath(string path)
        {
            // Null, empty or unchanged paths are ignored, so re-entering the current folder
            // neither reassigns the provider nor locks the controls.
            if (!string.IsNullOrEmpty(path) && !path.Equals(Provider.Path))
            {
                if (Provider != null)
                {
                    Provider.Path = path;
                }

                if (Button != null)
                {
                    // Both controls stay locked until a provider callback re-enables them, so no
                    // further change can be entered until the provider answers.
                    Button.interactable = false;
                    Button.image.color = disabledColor;
                }

                if (Path != null)
                {
                    Path.interactable = false;
                    Path.image.color = disabledColor;
                }
            }
        }

        /// <summary>Select the path.</summary>
        public void SelectPath()
        {
            if (Provider != null && ButtonText != null)
            {
                // The dialog opens at the current path; an empty result falls to the warning
                // branch below.
                string path = FileBrowser.OpenSingleFolder("Select Folder", Provider.Path);

                if (!string.IsNullOrEmpty(path))
                {
                    if (!path.Equals(Provider.Path))
                    {
                        // The chained assignment updates the label and the provider together;
                        // picking the same folder again changes nothing.
                        ButtonText.text = Provider.Path = path;

                        if (Button != null)
                        {
                            Button.interactable = false;
                            Button.image.color = disabledColor;
                        }

                        if (Path != null)
                        {
                            Path.interactable = false;
                            Path.image.color = disabledColor;
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("No path selected!");
                }
            }
        }

        public void SelectDB()
        {
            if (Provider != null)
            {
                // Only .djdb files are offered, and the dialog starts in
                // Application.persistentDataPath.
                ExtensionFilter[] extensions = new[] { new ExtensionFilter("DJ DB Files", new string[] { "djdb" }) };

                string dbPath = FileBrowser.OpenSingleFile("Select File", Application.persistentDataPath, extensions);

                if (!string.IsNullOrEmpty(dbPath))
                {
                    Provider.LoadDB(dbPath);
                }
                else
                {
                    Debug.LogWarning("No DB file selected!");
                }
            }
        }

        #endregion


        #region Callback methods

        /// <summary>
        /// Unlocks both controls and restores the colors captured in Start.
        /// </summary>
        private void onRecordsChange()
        {
            if (Button != null)
            {
                Button.interactable = true;
                Button.image.color = buttonColor;
            }

            if (Path != null)
            {
                Path.interactable = true;
                Path.image.color = pathColor;
            }
        }
        /// <summary>
        /// Errors unlock the UI as well; without this, a failed load would leave the button and
        /// field disabled.
        /// </summary>
        private void onErrorProvider(string info)
        {
            onRecordsChange();
        }

        #endregion
    }
}
