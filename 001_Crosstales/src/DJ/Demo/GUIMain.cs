/*
 * Fills the demo header texts once at start and keeps the played-record count, total play time and
 * an offline indicator current while running. It also provides UI button handlers for fullscreen,
 * links, quitting and scene changes. The counters come from Util.Context and are rewritten roughly
 * once per second rather than every frame, while the offline indicator is checked every frame.
 * Scene changes are deferred through Invoke and end in a load by build index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Crosstales.Common.Util;
using Crosstales.DJ.Util;

namespace Crosstales.DJ.Demo
{
   /// <summary>Main GUI for all scenes.</summary>
   [HelpURL("https://docs.example/DJ/api/class_d_j_1_1_demo_1_1_g_u_i_main.html")]
   public class GUIMain : MonoBehaviour
   {

      #region Variables

      [Header("UI Objects")]
      public Text Name;
      public Text Version;
      public Text Scene;
      public GameObject InternetNotAvailable;

      public Toggle FullscreenToogle;

      public Text TotalRecords;
      public Text ElapsedTotalTime;

      /// <summary>
      /// Starts at 1 so the first Update already passes the threshold: 1 + 0.016 = 1.016 &gt; 1
      /// refreshes the counters at once, then the value resets to 0 for the next second.
      /// </summary>
      private float delayCount = 1f;

      [Header("Scene-Link")]
      public int IndexPreviousScene;
      public int IndexNextScene;

      #endregion


      #region MonoBehaviour methods

      public void Start()
      {
         // Only switches the toggle off; when the app is fullscreen, the toggle keeps the state
         // set in the scene.
         if (FullscreenToogle != null && !Screen.fullScreen)
         {
            FullscreenToogle.isOn = false;
         }

         if (Name != null)
         {
            Name.text = "DJ PRO";
         }

         if (Version != null)
         {
            Version.text = "2020.1.0";
         }

         if (TotalRecords != null)
         {
            TotalRecords.text = Util.Context.TotalRecordsPlayed.ToString();
         }

         if (ElapsedTotalTime != null)
         {
            ElapsedTotalTime.text = BaseHelper.FormatSecondsToHourMinSec(Util.Context.TotalPlayTime);
         }

         if (Scene != null)
         {
            Scene.text = SceneManager.GetActiveScene().name;
         }
      }

      public void Update()
      {
         delayCount += Time.deltaTime;

         if (delayCount > 1f)
         {
            delayCount = 0f;

            if (TotalRecords != null)
            {
               TotalRecords.text = Util.Context.TotalRecordsPlayed.ToString();
            }

            if (ElapsedTotalTime != null)
            {
               ElapsedTotalTime.text = BaseHelper.FormatSecondsToHourMinSec(Util.Context.TotalPlayTime);
            }
         }

         if (InternetNotAvailable != null)
         {
            InternetNotAvailable.SetActive(!BaseHelper.isInternetAvailable);
         }
      }

      #endregion


      #region Public methods

      public void FullscreenEnabled(bool val)
      {
         Screen.fullScreen = val;
      }

      public void OpenAssetURL()
      {
         Application.OpenURL("https://assetstore.unity.com/lists/publisher-00000?aid=YOUR_AFFILIATE_ID");
      }

      public void OpenCTURL()
      {
         Application.OpenURL("https://www.publisher.example");
      }

      public void Open1FM()
      {
         Application.OpenURL("http://www.1.fm/");
      }

      public void PreviousScene()
      {
         // Invoke finds its target by the method name string, so renaming previousScene or
         // nextScene stops the scene change without any compile error.
         Invoke("previousScene", Constants.INVOKE_DELAY);
      }

      public void NextScene()
      {
         Invoke("nextScene", Constants.INVOKE_DELAY);
      }

      public void Quit()
      {
         // Quitting is skipped in the Editor; outside it, the application exits.
         if (!Application.isEditor)
         {
            Application.Quit();
         }
      }

      #endregion

      #region Private methods

      private void previousScene()
      {
         SceneManager.LoadScene(IndexPreviousScene);
      }

      private void nextScene()
      {
         SceneManager.LoadScene(IndexNextScene);
      }

      #endregion
   }
}
