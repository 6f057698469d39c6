// Stand-in for the Unity engine's player loop: the world of live objects, the frame step, Time and Input.
//
// EngineHost is the ONE stand-in-only entry: the engine has no such class. A host (the example) or a
// test uses it to do what the engine itself does: clear the world (Reset), run frames (Step, RunFor,
// RunUntil), feed keys and the mouse (PressKey, MousePosition), register the scenes that
// SceneManager.LoadScene loads (RegisterScene), and read what the scripts asked of the engine
// (QuitRequested, OpenedUrls, TakeChangedTexts). Time is simulated: each Step advances it by its
// deltaTime; with RealTime set, Step also waits until that much wall-clock time has passed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
   public static class EngineHost
   {
      #region Host API

      /// <summary>Raised at the end of every Step (after LateUpdate) with its deltaTime; tweens advance here.</summary>
      public static event Action<float> FrameEnded;

      /// <summary>Raised by Reset before the world is cleared.</summary>
      public static event Action Resetting;

      /// <summary>Set by Application.Quit().</summary>
      public static bool QuitRequested { get; internal set; }

      /// <summary>Every address given to Application.OpenURL.</summary>
      public static List<string> OpenedUrls { get; } = new List<string>();

      /// <summary>What Input.mousePosition returns.</summary>
      public static Vector3 MousePosition { get; set; }

      /// <summary>When set, Step paces itself to the wall clock and realtimeSinceStartup reads it.</summary>
      public static bool RealTime { get; set; }

      /// <summary>Clears the world silently and sets time, input, scenes, the quality level and the quit flag back.</summary>
      public static void Reset()
      {
         try { Resetting?.Invoke(); } catch (Exception ex) { Debug.LogException(ex); }

         foreach (GameObject go in Objects) foreach (Object o in go.components.Prepend<Object>(go)) o.destroyed = true;

         Objects.Clear(); Roots.Clear(); Behaviours.Clear(); Coroutines.Clear(); Invokes.Clear(); PendingDestroys.Clear();
         pressed.Clear(); down.Clear(); scenes.Clear(); changedTexts.Clear(); OpenedUrls.Clear();
         UnityEngine.EventSystems.EventSystem.systems.Clear();
         QuitRequested = false; pendingScene = null; ActiveScene = new Scene("", -1); MousePosition = Vector3.zero;
         Screen.fullScreen = false; QualitySettings.level = 0; inFrame = false; InEndOfFrame = false;
         Time.Reset(); fixedAccumulator = 0; clock.Restart(); lastFrameEnd = TimeSpan.Zero;
         PlayerPrefs.Unload();
      }

      /// <summary>Runs one frame.</summary>
      public static void Step(float deltaTime = 0.02f)
      {
         Time.frameCount++;
         Time.deltaTime = deltaTime;
         Time.timeD += deltaTime;
         down.Clear(); down.UnionWith(pressed); pressed.Clear();
         inFrame = true;

         try
         {
            foreach (Behaviour b in Behaviours.ToArray())
            {
               if (b.live && !b.started) { b.started = true; b.Send("Start"); }
            }

            fixedAccumulator += deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
            {
               fixedAccumulator -= Time.fixedDeltaTime;
               SendAll("FixedUpdate");
            }

            SendAll("Update");
            RunInvokes();
            RunCoroutines(false);

            foreach (Behaviour b in Behaviours.ToArray())
            {
               if (b.live) try { b.EngineFrame(deltaTime); } catch (Exception ex) { Debug.LogException(ex); }
            }

            SendAll("LateUpdate");
            try { FrameEnded?.Invoke(deltaTime); } catch (Exception ex) { Debug.LogException(ex); }

            InEndOfFrame = true;
            RunCoroutines(true);
            InEndOfFrame = false;

            ProcessDestroys();

            if (pendingScene is int index) { pendingScene = null; DoLoadScene(index); }
         }
         finally
         {
            inFrame = false;
            InEndOfFrame = false;
            down.Clear();
         }

         if (RealTime)
         {
            lastFrameEnd += TimeSpan.FromSeconds(deltaTime);
            TimeSpan wait = lastFrameEnd - clock.Elapsed;
            if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            else lastFrameEnd = clock.Elapsed;
         }
      }

      public static void RunFor(float seconds, float deltaTime = 0.02f)
      {
         double end = Time.timeD + seconds - 1e-6;
         while (Time.timeD < end) Step(deltaTime);
      }

      /// <summary>Steps until done() or the simulated time is used up; returns done().</summary>
      public static bool RunUntil(Func<bool> done, float maxSeconds, float deltaTime = 0.02f)
      {
         double end = Time.timeD + maxSeconds - 1e-6;
         while (!done() && Time.timeD < end) Step(deltaTime);
         return done();
      }

      /// <summary>Input.GetKeyDown(key) is true during the next frame step only.</summary>
      public static void PressKey(KeyCode key) => pressed.Add(key);

      public static void RegisterScene(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);

      /// <summary>The Texts whose text changed since the last call, in the order of their first change.</summary>
      public static List<UnityEngine.UI.Text> TakeChangedTexts()
      {
         List<UnityEngine.UI.Text> result = changedTexts.Where(t => t).ToList();
         changedTexts.Clear();
         return result;
      }

      #endregion

      #region The world

      internal static readonly List<GameObject> Objects = new List<GameObject>();
      internal static readonly List<Transform> Roots = new List<Transform>();
      internal static readonly List<Behaviour> Behaviours = new List<Behaviour>();
      internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
      internal static readonly List<InvokeCall> Invokes = new List<InvokeCall>();
      internal static readonly List<Object> PendingDestroys = new List<Object>();
      internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
      internal static Scene ActiveScene = new Scene("", -1);
      internal static bool InEndOfFrame;
      internal static int Suspended; // > 0 while Instantiate builds a copy: no messages yet

      private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
      private static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
      private static readonly List<UnityEngine.UI.Text> changedTexts = new List<UnityEngine.UI.Text>();
      private static bool inFrame;
      private static int? pendingScene;
      private static double fixedAccumulator;
      internal static readonly Stopwatch clock = Stopwatch.StartNew();
      private static TimeSpan lastFrameEnd;

      internal sealed class InvokeCall { internal MonoBehaviour Owner; internal string Method; internal double Due; }

      internal static void TextChanged(UnityEngine.UI.Text text)
      {
         if (!changedTexts.Contains(text)) changedTexts.Add(text);
      }

      private static void SendAll(string message)
      {
         foreach (Behaviour b in Behaviours.ToArray()) if (b.live && b.started) b.Send(message);
      }

      private static void RunInvokes()
      {
         foreach (InvokeCall call in Invokes.Where(i => i.Due <= Time.timeD + 1e-5).OrderBy(i => i.Due).ToArray())
         {
            if (!Invokes.Remove(call) || call.Owner.destroyed) continue;
            System.Reflection.MethodInfo m = Behaviour.FindMethod(call.Owner.GetType(), call.Method);
            if (m != null) call.Owner.Call(m);
            else Debug.LogError("Trying to Invoke method: " + call.Owner.GetType().Name + "." + call.Method + " couldn't be called.");
         }
      }

      private static void RunCoroutines(bool endOfFrame)
      {
         foreach (Coroutine c in Coroutines.ToArray())
         {
            if (c.done) continue;
            if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
            else if ((c.wait is WaitForEndOfFrame) == endOfFrame && c.Ready()) c.Resume();
         }
         Coroutines.RemoveAll(c => c.done);
      }

      /// <summary>Destroys at once when no frame runs, else at the end of this frame.</summary>
      internal static void Destroy(Object obj)
      {
         if (obj is null || obj.destroyed) return;
         if (!inFrame) DestroyNow(obj);
         else if (!PendingDestroys.Contains(obj)) PendingDestroys.Add(obj);
      }

      private static void ProcessDestroys()
      {
         while (PendingDestroys.Count > 0)
         {
            Object[] batch = PendingDestroys.ToArray();
            PendingDestroys.Clear();
            foreach (Object o in batch) DestroyNow(o);
         }
      }

      internal static void DestroyNow(Object obj)
      {
         if (obj.destroyed) return;
         if (obj is GameObject go)
         {
            foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
            foreach (Component c in go.components.ToArray()) DestroyComponent(c);
            go.transform.Siblings().Remove(go.transform);
            go.transform.parentT = null;
            Objects.Remove(go);
            go.destroyed = true;
         }
         else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
         else if (obj is Component c) { DestroyComponent(c); c.gameObject.components.Remove(c); }
         else obj.destroyed = true;
      }

      private static void DestroyComponent(Component c)
      {
         if (c is Behaviour b)
         {
            b.Disable();
            if (b.awoken) b.Send("OnDestroy");
            Behaviours.Remove(b);
            (b as MonoBehaviour)?.StopAll(true);
         }
         c.destroyed = true;
      }

      /// <summary>
      /// Runs a change of active state or parent and sends Awake/OnEnable or OnDisable to the objects
      /// of the subtree whose activeInHierarchy it changed.
      /// </summary>
      internal static void Transition(GameObject root, Action change)
      {
         List<GameObject> nodes = new List<GameObject>();
         root.transform.Collect(nodes);
         bool[] before = nodes.Select(n => n.activeInHierarchy).ToArray();
         change();
         if (Suspended > 0) return;
         for (int i = 0; i < nodes.Count; i++)
         {
            if (before[i] == nodes[i].activeInHierarchy) continue;
            foreach (Behaviour b in nodes[i].components.OfType<Behaviour>().ToArray())
            {
               if (before[i])
               {
                  b.Disable();
                  (b as MonoBehaviour)?.StopAll(false);
               }
               else if (!b.destroyed && nodes[i].activeInHierarchy) b.Wake();
            }
         }
      }

      internal static void Activate(GameObject go)
      {
         foreach (Behaviour b in go.components.OfType<Behaviour>().ToArray()) if (!b.destroyed && go.activeInHierarchy) b.Wake();
      }

      #endregion

      #region Scenes

      internal static void LoadScene(int index)
      {
         if (!scenes.ContainsKey(index)) Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
         else if (inFrame) pendingScene = index;
         else DoLoadScene(index);
      }

      private static void DoLoadScene(int index)
      {
         foreach (Transform root in Roots.ToArray()) DestroyNow(root.gameObject);
         ActiveScene = new Scene(scenes[index].name, index);
         scenes[index].build?.Invoke();
      }

      #endregion
   }

   /// <summary>Simulated time, advanced by EngineHost.Step.</summary>
   public static class Time
   {
      internal static double timeD;

      public static float deltaTime { get; internal set; }
      public static float time => (float)timeD;
      public static float fixedDeltaTime { get; set; } = 0.02f;
      public static int frameCount { get; internal set; }
      public static float realtimeSinceStartup => EngineHost.RealTime ? (float)EngineHost.clock.Elapsed.TotalSeconds : (float)timeD;

      internal static void Reset()
      {
         timeD = 0; deltaTime = 0; frameCount = 0; fixedDeltaTime = 0.02f;
      }
   }

   /// <summary>Keys and the mouse as the host feeds them (EngineHost.PressKey, EngineHost.MousePosition).</summary>
   public static class Input
   {
      public static bool GetKeyDown(KeyCode key) => EngineHost.down.Contains(key);
      public static Vector3 mousePosition => EngineHost.MousePosition;
   }

   public enum KeyCode
   {
      None = 0, Return = 13, Escape = 27, Space = 32,
      A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
   }
}
