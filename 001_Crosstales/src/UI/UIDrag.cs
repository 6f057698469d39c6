/*
 * Moves this object with the mouse while it is dragged. BeginDrag stores the offset between the
 * object's position and the pointer, and OnDrag places the object at the pointer plus that offset,
 * so the grab point stays under the cursor. Start must run first to cache the transform.
 */
using UnityEngine;

namespace Crosstales.UI
{
    public class UIDrag : MonoBehaviour
    {
        #region Variables

        private float offsetX;

        private float offsetY;

        private Transform tf;

        #endregion


        #region MonoBehaviour methods

        public void Start()
        {
            tf = transform;
        }

        #endregion


        #region Public methods

        public void BeginDrag()
        {
            Vector3 pos = tf.position;
            offsetX = pos.x - Input.mousePosition.x;
            offsetY = pos.y - Input.mousePosition.y;
        }

        public void OnDrag()
        {
            tf.position = new Vector3(offsetX + Input.mousePosition.x, offsetY + Input.mousePosition.y);
        }

        #endregion
    }
}
