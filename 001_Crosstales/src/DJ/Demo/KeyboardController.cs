using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Crosstales.DJ.Demo
{
    /// <summary>Allows to play, stop, pause, play next or previous with the keyboard.</summary>
    [HelpURLAttribute("https://www.samplestudio.example/media/data/assets/DJ/api/class_crosstales_1_1_d_j_1_1_demo_1_1_keyboard_controller.html")]
    public class KeyboardController : MonoBehaviour
    {
        #region Variables

        /// <summary>Key to play a record (default: 'S').</summary>
        public KeyCode Play = KeyCode.S;

        /// <summary>Key to stop a record (default: 'W').</summary>
        public KeyCode Stop = KeyCode.W;

        /// <summary>Key to pause a record (default: 'Space').</summary>
        public KeyCode Pause = KeyCode.Space;

        /// <summary>Key to switch to the previous record (default: 'A').</summary>
        public KeyCode Previous = KeyCode.A;

        /// <summary>Key to switch to the next record (default: 'D').</summary>
        public KeyCode Next = KeyCode.D;

        // UI
        public Button ButtonPlay;

        public Button ButtonStop;

        public Button ButtonPause;

        public Button ButtonPrevious;

        public Button ButtonNext;

        #endregion


        #region MonoBehaviour methods

        /// <summary>
        /// Each key is checked on its own every frame, so several keys pressed in the same frame
        /// press several buttons, in the order play, stop, pause, previous, next.
        /// </summary>
        public void Update()
        {
            // One event data object built from the current EventSystem is shared by all submits of
            // this frame.
            PointerEventData ped = new PointerEventData(EventSystem.current);

            // A submit event goes through the button's own handler, so a non-interactable button
            // ignores the key just as it ignores a click. Unassigned buttons are skipped.
            if (Input.GetKeyDown(Play) && ButtonPlay != null)
            {
                ExecuteEvents.Execute(ButtonPlay.gameObject, ped, ExecuteEvents.submitHandler);
            }

            if (Input.GetKeyDown(Stop) && ButtonStop != null)
            {
                ExecuteEvents.Execute(ButtonStop.gameObject, ped, ExecuteEvents.submitHandler);
            }

            if (Input.GetKeyDown(Pause) && ButtonPause != null)
            {
                ExecuteEvents.Execute(ButtonPause.gameObject, ped, ExecuteEvents.submitHandler);
            }

            if (Input.GetKeyDown(Previous) && ButtonPrevious != null)
            {
                ExecuteEvents.Execute(ButtonPrevious.gameObject, ped, ExecuteEvents.submitHandler);
            }

            if (Input.GetKeyDown(Next) && ButtonNext != null)
            {
                ExecuteEvents.Execute(ButtonNext.gameObject, ped, ExecuteEvents.submitHandler);
            }
        }

        #endregion
    }
}
