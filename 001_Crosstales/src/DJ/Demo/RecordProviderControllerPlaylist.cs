/*
 * Lets the playlist source of a RecordProviderPlaylist be changed in the UI, either from a string
 * given to SetUrl or from a playlist file chosen in a native dialog by SelectUrl, and loads saved
 * DB files through SelectDB. Setup in Start runs on every platform, with no web-platform check.
 * Any accepted change writes Provider.URL, then locks and tints the button and input field. They
 * stay locked until the provider raises OnRecordsChange or OnErrorProvider, and those handlers
 * restore the colors cached in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using Crosstales.FB;
using System.IO;

namespace Crosstales.DJ.Demo
{
    /// <summary>Controller for the RecordProvider prefabs.</summary>
    [HelpURLAttribute("https://www.samplestudio.example/media/data/assets/DJ/api/class_crosstales_1_1_d_j_1_1_demo_1_1_record_provider_controller_playlist.html")]
    public class RecordProviderControllerPlaylist : MonoBehaviour
    {
        #region Variables

        /// <summary>Holds the current RecordProvider.</summary>
        public Provider.RecordProviderPlaylist Provider;

        /// <summary>Input filed for the website path.</summary>
        public InputField Url;

        /// <summary>UI button to un-/lock the path input field.</summary>
        public Button Button;

        /// <summary>Button text.</summary>
        public Text ButtonText;

        /// <summary>
        /// Tint for both controls while they are locked after a URL change.
        /// </summary>
        private readonly Color disabledColor = new Color32(255, 183, 77, 255);
        /// <summary>
        /// Original colors, captured in Start before any tinting and restored by the callbacks.
        /// </summary>
        private Color urlColor;
        private Color buttonColor;

        #endregion


        #region MonoBehaviour methods

        public void Start()
        {
            if (Button != null)
            {
                buttonColor = Button.image.color;
            }

            if (Url != null)
            {
                urlColor = Url.image.color;
            }

            if (Button != null)
            {
                // The button is visible but locked until the provider first reports records or an
                // error.
                Button.gameObject.SetActive(true);
                Button.interactable = false;
            }

            if (ButtonText != null)
            {
                // The button label shows the provider's current URL; SelectUrl updates it on each
                // accepted change.
                ButtonText.text = Provider.URL;
            }

            if (Url != null)
            {
                Url.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Subscriptions here are removed in OnDisable, so each enable/disable cycle leaves no
        /// extra handlers behind.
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
        /// <param name="url">New path.</param>
        public void SetUrl(string url)
        {
            // Null, empty or unchanged values are ignored, so the controls are only locked when
            // the URL really changes.
            if (!string.IsNullOrEmpty(url) && !url.Equals(Provider.URL))
            {
                if (Provider != null)
                {
                    Provider.URL = url;
                }

                if (Button != null)
                {
                    // Locking both controls means no second URL can be entered until a provider
                    // callback unlocks them.
                    Button.interactable = false;
                    Button.image.color = disabledColor;
                }

                if (Url != null)
                {
                    Url.interactable = false;
                    Url.image.color = disabledColor;
                }
            }
        }

        /// <summary>Select the path.</summary>
        public void SelectUrl()
        {
            if (Provider != null && ButtonText != null)
            {
                // The dialog offers only .pls, .m3u and .m3u8 files.
                ExtensionFilter[] extensions = new[] { new ExtensionFilter("Playlist Files", new string[] { "pls", "m3u", "m3u8" }) };
                // The start folder is empty when the URL is empty or a valid web URL. Otherwise it
                // is treated as a local file, and the dialog opens in the folder holding it, e.g.
                // the folder music for music/list.m3u.
                string folder = string.IsNullOrEmpty(Provider.URL) || Common.Util.BaseHelper.isValidURL(Provider.URL) ? "" : Path.GetDirectoryName(Provider.URL);
                string url = FileBrowser.OpenSingleFile("Select File", folder, extensions);

                if (!string.IsNullOrEmpty(url))
                {
                    if (!url.Equals(Provider.URL))
                    {
                        // The label and provider are updated together; choosing the current file
                        // again leaves everything as it is.
                        ButtonText.text = Provider.URL = url;

                        if (Button != null)
                        {
                            Button.interactable = false;
                            Button.image.color = disabledColor;
                        }

                        if (Url != null)
                        {
                            Url.interactable = false;
                            Url.image.color = disabledColor;
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("No playlist file selected!");
                }
            }
        }

        public void SelectDB()
        {
            if (Provider != null)
            {
                // DB files are limited to .djdb and browsed from Application.persistentDataPath.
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
        /// Re-enables both controls with their original colors after the provider has processed the
        /// new URL.
        /// </summary>
        private void onRecordsChange()
        {
            if (Button != null)
            {
                Button.interactable = true;
                Button.image.color = buttonColor;
            }

            if (Url != null)
            {
                Url.interactable = true;
                Url.image.color = urlColor;
            }
        }

        /// <summary>
        /// Errors unlock the controls too, so a bad playlist does not leave the UI locked.
        /// </summary>
        private void onErrorProvider(string info)
        {
            onRecordsChange();
        }
        #endregion
    }
}
