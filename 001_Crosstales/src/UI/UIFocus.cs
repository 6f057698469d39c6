/*
 * Gives this window focus when OnPanelEnter is called. The method reports the object to a
 * UIWindowManager, sets the alpha of the header image and reorders the transform among its
 * siblings. Start must run first: it finds the manager on the object named ManagerName and the
 * header at the child path Panel/Header, so both must exist.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Crosstales.UI
{
    /// <summary>UI-focus of the UI parent.</summary>
    public class UIFocus : MonoBehaviour
    {
        #region Variables

        /// <summary>Name of the gameobject containing the UIWindowManager.</summary> 
        [Tooltip("Name of the gameobject containing the UIWindowManager.")]
        public String ManagerName = "Canvas";

        private UIWindowManager manager;
        private Image image;

        private Transform tf;

        #endregion

        #region MonoBehaviour methods

        public void Start()
        {
            tf = transform;
            manager = GameObject.Find(ManagerName).GetComponent<UIWindowManager>();
            image = tf.Find("Panel/Header").GetComponent<Image>();
        }

        #endregion

        #region Public methods

        public void OnPanelEnter()
        {
            manager.ChangeState(gameObject);

            Color col = image.color;
            col.a = 255;
            image.color = col;

            tf.SetAsLastSibling();
            tf.SetAsFirstSibling();
            tf.SetSiblingIndex(-1);
            tf.GetSiblingIndex();
        }

        #endregion
    }
}
