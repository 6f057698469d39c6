// Stand-in for the Unity engine's UnityEvent: listeners added in code, called in order by Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
   public delegate void UnityAction();

   public abstract class UnityEventBase
   {
      /// <summary>A copy with its own listener list (Instantiate copies events this way).</summary>
      internal abstract UnityEventBase Copy();
   }

   public class UnityEvent : UnityEventBase
   {
      private List<UnityAction> listeners = new List<UnityAction>();

      public void AddListener(UnityAction call) => listeners.Add(call);

      public void Invoke()
      {
         foreach (UnityAction call in listeners.ToArray()) call();
      }

      internal override UnityEventBase Copy()
      {
         UnityEvent copy = (UnityEvent)MemberwiseClone();
         copy.listeners = new List<UnityAction>(listeners);
         return copy;
      }
   }
}
