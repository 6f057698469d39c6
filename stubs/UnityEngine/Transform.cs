// Stand-in for the Unity engine's Transform and RectTransform: position and rotation (local and world),
// Rotate, the parent and its ordered children, Find by path, and the sibling calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
   public class Transform : Component
   {
      internal Transform parentT;
      internal readonly List<Transform> children = new List<Transform>();

      public Vector3 localPosition { get; set; }

      public Quaternion localRotation { get; set; } = Quaternion.identity;

      public Vector3 position
      {
         get => parentT == null ? localPosition : parentT.position + parentT.rotation * localPosition;
         set => localPosition = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * (value - parentT.position);
      }

      public Quaternion rotation
      {
         get => parentT == null ? localRotation : parentT.rotation * localRotation;
         set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
      }

      public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

      /// <summary>Rotates by these Euler angles (degrees) about the local axes.</summary>
      public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);

      public Transform parent { get => parentT; set => SetParent(value); }

      public void SetParent(Transform p) => SetParent(p, true);

      /// <summary>Moves this object under p (null: a root); the world position and rotation stay if asked.</summary>
      public void SetParent(Transform p, bool worldPositionStays)
      {
         if (ReferenceEquals(p, parentT)) return;
         Vector3 pos = position;
         Quaternion rot = rotation;
         EngineHost.Transition(gameObject, () =>
         {
            Siblings().Remove(this);
            parentT = p;
            Siblings().Add(this);
         });
         if (worldPositionStays)
         {
            position = pos;
            rotation = rot;
         }
      }

      public int childCount => children.Count;

      public Transform GetChild(int index) => children[index];

      /// <summary>A descendant by a path of child names separated by '/', or null.</summary>
      public Transform Find(string path)
      {
         Transform t = this;
         foreach (string part in path.Split('/'))
         {
            t = t.children.FirstOrDefault(c => c.name == part);
            if (t == null) return null;
         }
         return t;
      }

      public int GetSiblingIndex() => Siblings().IndexOf(this);

      public void SetAsFirstSibling() => SetSiblingIndex(0);

      public void SetAsLastSibling() => SetSiblingIndex(Siblings().Count - 1);

      /// <summary>Moves this transform to the index, kept within the sibling list.</summary>
      public void SetSiblingIndex(int index)
      {
         List<Transform> siblings = Siblings();
         siblings.Remove(this);
         siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
      }

      internal List<Transform> Siblings() => parentT != null ? parentT.children : EngineHost.Roots;

      internal void Collect(List<GameObject> nodes)
      {
         nodes.Add(gameObject);
         foreach (Transform child in children) child.Collect(nodes);
      }
   }

   public class RectTransform : Transform
   {
      public Vector2 offsetMin { get; set; }

      public Vector2 offsetMax { get; set; }
   }
}
