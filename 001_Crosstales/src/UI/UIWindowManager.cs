using UnityEngine;
using UnityEngine.UI;

namespace Crosstales.UI
{
   /// <summary>Manages the windows of a UI: one is active, the headers of the others are dimmed.</summary>
   public class UIWindowManager : MonoBehaviour
   {
      #region Variables

      /// <summary>All windows of the UI, each with an Image at "Panel/Header".</summary>
      [Tooltip("All windows of the UI, each with an Image at 'Panel/Header'.")]
      public GameObject[] Windows;

      /// <summary>Alpha of the headers of the inactive windows.</summary>
      private const float dimmedAlpha = 0.2f;

      /// <summary>The active window.</summary>
      private GameObject activeWindow;

      #endregion


      #region Public methods

      /// <summary>Makes a window the active one and dims the headers of all other windows.</summary>
      /// <param name="window">The new active window.</param>
      public void ChangeState(GameObject window)
      {
         activeWindow = window;

         if (Windows != null)
         {
            foreach (GameObject win in Windows)
            {
               if (win != null && win != activeWindow)
               {
                  Transform header = win.transform.Find("Panel/Header");
                  Image image = header != null ? header.GetComponent<Image>() : null;

                  if (image != null)
                  {
                     Color col = image.color;
                     col.a = dimmedAlpha;
                     image.color = col;
                  }
               }
            }
         }
      }

      #endregion
   }
}
