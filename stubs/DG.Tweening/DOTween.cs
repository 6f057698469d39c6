// Stands in for the tween library (DG.Tweening.DOTween): float tweens from the getter's value at their
// first update to the end value, eased, advanced by each engine frame's deltaTime; the completion
// callback runs when a tween ends; a tween linked to a GameObject is killed when that object is destroyed.
// EngineHost.Reset drops every tween.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
   public delegate T DOGetter<out T>();
   public delegate void DOSetter<in T>(T pNewValue);
   public delegate void TweenCallback();

   public enum Ease { InOutSine, OutQuad }

   public class Tweener
   {
      private readonly DOGetter<float> getter;
      private readonly DOSetter<float> setter;
      private readonly float endValue, duration;
      private readonly Ease ease;
      private TweenCallback onComplete;
      private GameObject link;
      private float startValue;
      private double elapsed;
      private bool started;

      internal Tweener(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, Ease ease)
      {
         this.getter = getter;
         this.setter = setter;
         this.endValue = endValue;
         this.duration = duration;
         this.ease = ease;
      }

      public Tweener OnComplete(TweenCallback action)
      {
         onComplete = action;
         return this;
      }

      public Tweener SetLink(GameObject gameObject)
      {
         link = gameObject;
         return this;
      }

      /// <summary>Advances the tween; true when it has ended.</summary>
      internal bool Advance(float deltaTime)
      {
         if (link is not null && link == null) return true;
         if (!started)
         {
            started = true;
            startValue = getter();
         }
         elapsed += (double)(decimal)deltaTime;
         float t = duration > 0f && elapsed < duration - 1e-5 ? (float)(elapsed / duration) : 1f;
         float k = ease == Ease.InOutSine ? -0.5f * ((float)Math.Cos(Math.PI * t) - 1f) : -t * (t - 2f);
         setter(startValue + (endValue - startValue) * k);
         if (t < 1f) return false;
         onComplete?.Invoke();
         return true;
      }
   }

   public static class DOTween
   {
      private static readonly List<Tweener> tweens = new List<Tweener>();

      public static Ease defaultEaseType = Ease.OutQuad;

      static DOTween()
      {
         EngineHost.FrameEnded += update;
         EngineHost.Resetting += () => tweens.Clear();
      }

      public static void Init() { }

      public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
      {
         var tween = new Tweener(getter, setter, endValue, duration, defaultEaseType);
         tweens.Add(tween);
         return tween;
      }

      private static void update(float deltaTime)
      {
         foreach (Tweener tween in tweens.ToArray())
         {
            if (tween.Advance(deltaTime)) tweens.Remove(tween);
         }
      }
   }
}
