// Stand-in for the Unity engine's Behaviour and MonoBehaviour: lifecycle messages found by name (any
// visibility), enabled, coroutines with their yield instructions, and Invoke by method name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
   public class Behaviour : Component
   {
      [NonSerialized] internal bool awoken;   // Awake sent
      [NonSerialized] internal bool live;     // OnEnable sent, no OnDisable since
      [NonSerialized] internal bool started;  // Start sent
      private bool m_Enabled = true;

      private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

      public bool enabled
      {
         get => m_Enabled;
         set
         {
            if (m_Enabled == value) return;
            m_Enabled = value;
            if (destroyed || !awoken || !gameObject.activeInHierarchy) return;
            if (value) Wake();
            else Disable();
         }
      }

      public bool isActiveAndEnabled => live && !destroyed;

      /// <summary>Called by EngineHost.Step on every active and enabled Behaviour after Update, Invokes and coroutines.</summary>
      internal virtual void EngineFrame(float deltaTime) { }

      internal void Wake()
      {
         if (!awoken)
         {
            awoken = true;
            Send("Awake");
         }
         if (m_Enabled && !live && !destroyed && gameObject.activeInHierarchy)
         {
            live = true;
            Send("OnEnable");
         }
      }

      internal void Disable()
      {
         if (!live) return;
         live = false;
         Send("OnDisable");
      }

      /// <summary>A parameterless instance method by exact name, any visibility, searched up the type hierarchy.</summary>
      internal static MethodInfo FindMethod(Type type, string name)
      {
         lock (methods)
         {
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
               for (Type t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
               {
                  m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
               }
               methods[(type, name)] = m;
            }
            return m;
         }
      }

      /// <summary>Sends a lifecycle message; an exception is logged, as the engine does.</summary>
      internal void Send(string message)
      {
         MethodInfo m = FindMethod(GetType(), message);
         if (m != null) Call(m);
      }

      internal void Call(MethodInfo m)
      {
         try
         {
            object result = m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            if (m.Name == "Start" && result is IEnumerator routine && this is MonoBehaviour mb) mb.StartCoroutine(routine);
         }
         catch (Exception ex)
         {
            Debug.LogException(ex);
         }
      }
   }

   public class MonoBehaviour : Behaviour
   {
      public Coroutine StartCoroutine(IEnumerator routine)
      {
         if (!gameObject.activeInHierarchy)
         {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
            return null;
         }
         Coroutine c = new Coroutine(this, routine);
         EngineHost.Coroutines.Add(c);
         c.Resume();
         return c;
      }

      public void StopAllCoroutines() => StopAll(false);

      internal void StopAll(bool withInvokes)
      {
         foreach (Coroutine c in EngineHost.Coroutines.Where(c => ReferenceEquals(c.owner, this))) c.done = true;
         if (withInvokes) EngineHost.Invokes.RemoveAll(i => ReferenceEquals(i.Owner, this));
      }

      /// <summary>Calls the parameterless method of this exact name (any visibility) after time seconds.</summary>
      public void Invoke(string methodName, float time) =>
         EngineHost.Invokes.Add(new EngineHost.InvokeCall { Owner = this, Method = methodName, Due = Time.timeD + time });
   }

   public class YieldInstruction { }

   /// <summary>Resumes the coroutine when this much simulated time has passed.</summary>
   public sealed class WaitForSeconds : YieldInstruction
   {
      internal readonly float seconds;

      public WaitForSeconds(float seconds) => this.seconds = seconds;
   }

   /// <summary>Resumes the coroutine at the end of the frame.</summary>
   public sealed class WaitForEndOfFrame : YieldInstruction { }

   /// <summary>Resumes the coroutine when isDone.</summary>
   public class AsyncOperation : YieldInstruction
   {
      public virtual bool isDone { get; }

      public virtual float progress { get; }
   }

   /// <summary>Keeps the coroutine waiting while keepWaiting.</summary>
   public abstract class CustomYieldInstruction : IEnumerator
   {
      public abstract bool keepWaiting { get; }

      public object Current => null;

      public bool MoveNext() => keepWaiting;

      public virtual void Reset() { }
   }

   /// <summary>A running coroutine: a stack of enumerators (nested ones run to their end first).</summary>
   public sealed class Coroutine : YieldInstruction
   {
      internal readonly MonoBehaviour owner;
      internal readonly IEnumerator routine;
      internal bool done;
      internal object wait;
      private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
      private int frame;
      private bool yieldedAtEndOfFrame;
      private double resumeAt;

      internal Coroutine(MonoBehaviour owner, IEnumerator routine)
      {
         this.owner = owner;
         this.routine = routine;
         stack.Push(routine);
      }

      internal bool Ready()
      {
         if (wait is WaitForEndOfFrame) return Time.frameCount > frame || !yieldedAtEndOfFrame;
         if (Time.frameCount <= frame) return false;
         switch (wait)
         {
            case WaitForSeconds _: return Time.timeD + 1e-5 >= resumeAt;
            case AsyncOperation op: return op.isDone;
            case CustomYieldInstruction y: return !y.keepWaiting;
            case Coroutine c: return c.done;
            default: return true;
         }
      }

      internal void Resume()
      {
         while (!done)
         {
            if (stack.Count == 0)
            {
               done = true;
               // a coroutine waiting for this one goes on at once
               foreach (Coroutine c in EngineHost.Coroutines.Where(c => c.wait == this && !c.done).ToArray()) c.Resume();
               return;
            }
            IEnumerator e = stack.Peek();
            bool more;
            try
            {
               more = e.MoveNext();
            }
            catch (Exception ex)
            {
               Debug.LogException(ex);
               done = true;
               return;
            }
            if (!more)
            {
               stack.Pop();
               continue;
            }
            object y = e.Current;
            if (y is IEnumerator nested && !(y is CustomYieldInstruction))
            {
               stack.Push(nested);
               continue;
            }
            wait = y;
            frame = Time.frameCount;
            yieldedAtEndOfFrame = EngineHost.InEndOfFrame;
            if (y is WaitForSeconds w) resumeAt = Time.timeD + w.seconds;
            return;
         }
      }
   }
}
