/*
 * Hides a chosen object at start and shows it once the linked Eventer reports that a record has
 * reached an event point. The handler is attached in OnEnable and detached in OnDisable, so it
 * only reacts while this component is enabled.
 */
using UnityEngine;
using Crosstales.DJ.Tool;
using Crosstales.DJ.Model;

namespace Crosstales.DJ.Demo
{
    /// <summary>Sample implementation of the event system.</summary>
    [HelpURL("https://docs.example/DJ/api/class_crosstales_1_1_d_j_1_1_demo_1_1_event_controller.html")]
    public class EventController : MonoBehaviour
    {
        #region Variables

        public GameObject EventObject;

        public Eventer Event;

        #endregion


        #region MonoBehaviour methods

        public void Start()
        {
            EventObject.SetActive(false);
        }

        public void OnEnable()
        {
            Event.OnEventPositionReached += onEventPositionReached;
        }

        public void OnDisable()
        {
            Event.OnEventPositionReached -= onEventPositionReached;
        }

        #endregion


        #region Private methods
        /// <summary>
        /// Both arguments are ignored: any event point on any record reveals the object, and
        /// nothing here hides it again.
        /// </summary>
        private void onEventPositionReached(Record record, EventPoint eventPoint)
        {
            EventObject.SetActive(true);
        }
        #endregion
    }
}
