using UnityEngine;

namespace Crosstales.DJ.Tool
{
   /// <summary>Cross fader between two players.</summary>
   public class CrossFader : MonoBehaviour
   {
      #region Variables

      /// <summary>First player, heard alone at position 0.</summary>
      [Tooltip("First player, heard alone at position 0.")]
      public BasePlayer PlayerA;

      /// <summary>Second player, heard alone at position 1.</summary>
      [Tooltip("Second player, heard alone at position 1.")]
      public BasePlayer PlayerB;

      /// <summary>Position of the fader between the first (0) and the second (1) player (default: 0.5).</summary>
      [Tooltip("Position of the fader between the first (0) and the second (1) player (default: 0.5).")]
      [Range(0f, 1f)]
      public float FaderPosition = 0.5f;

      #endregion


      #region MonoBehaviour methods

      /// <summary>
      /// Sets the volumes every frame, so a position changed from code or the inspector and a
      /// player that resets its volume both follow the fader.
      /// </summary>
      public void Update()
      {
         float pos = Mathf.Clamp01(FaderPosition);

         if (PlayerA != null)
         {
            PlayerA.Volume = 1f - pos;
         }

         if (PlayerB != null)
         {
            PlayerB.Volume = pos;
         }
      }

      #endregion
   }
}
