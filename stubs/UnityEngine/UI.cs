// Stand-in for the Unity engine's UI (UnityEngine.UI) and event system (UnityEngine.EventSystems):
// Text (a change of text is recorded for EngineHost.TakeChangedTexts), Image, RawImage, Button, Slider, Toggle,
// InputField, and ExecuteEvents sending submit and pointer enter/exit events to a GameObject's
// handlers. Nothing is drawn; the host may print the changed texts.
using System;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
   public interface IEventSystemHandler { }

   public interface ISubmitHandler : IEventSystemHandler
   {
      void OnSubmit(BaseEventData eventData);
   }

   public interface IPointerEnterHandler : IEventSystemHandler
   {
      void OnPointerEnter(PointerEventData eventData);
   }

   public interface IPointerExitHandler : IEventSystemHandler
   {
      void OnPointerExit(PointerEventData eventData);
   }

   public abstract class UIBehaviour : MonoBehaviour
   {
      public virtual bool IsActive() => isActiveAndEnabled;
   }

   /// <summary>current: the first enabled EventSystem in the scene, or null.</summary>
   public class EventSystem : UIBehaviour
   {
      internal static readonly System.Collections.Generic.List<EventSystem> systems = new System.Collections.Generic.List<EventSystem>();

      public static EventSystem current => systems.FirstOrDefault();

      private void OnEnable() => systems.Add(this);

      private void OnDisable() => systems.Remove(this);
   }

   public class BaseEventData
   {
      public BaseEventData(EventSystem eventSystem) => currentEventSystem = eventSystem;

      public EventSystem currentEventSystem { get; }
   }

   public class PointerEventData : BaseEventData
   {
      public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
   }

   public static class ExecuteEvents
   {
      public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

      public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);

      public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);

      public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);

      /// <summary>Calls functor on each active and enabled handler T of target; true if there was one.</summary>
      public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
      {
         if (target == null) return false;
         T[] handlers = target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
         foreach (T handler in handlers)
         {
            try { functor(handler, eventData); } catch (Exception ex) { Debug.LogException(ex); }
         }
         return handlers.Length > 0;
      }
   }
}

namespace UnityEngine.UI
{
   public abstract class Graphic : UIBehaviour
   {
      [NonSerialized] private Material instance;

      private static Material defaultMaterial;

      static Graphic()
      {
         EngineHost.Resetting += () => defaultMaterial = null;
      }

      public virtual Color color { get; set; } = Color.white;

      /// <summary>The material set on this graphic, else the default UI material that all graphics share.</summary>
      public virtual Material material { get => instance ?? (defaultMaterial ??= new Material()); set => instance = value; }
   }

   public abstract class MaskableGraphic : Graphic { }

   public class Image : MaskableGraphic { }

   public class RawImage : MaskableGraphic
   {
      /// <summary>The texture shown.</summary>
      public Texture2D texture { get; set; }
   }

   public class Text : MaskableGraphic
   {
      private string m_Text = string.Empty;

      /// <summary>A change is recorded for EngineHost.TakeChangedTexts.</summary>
      public virtual string text
      {
         get => m_Text;
         set
         {
            value = value ?? string.Empty;
            if (m_Text == value) return;
            m_Text = value;
            EngineHost.TextChanged(this);
         }
      }

      public int fontSize { get; set; } = 14;
   }

   public class Selectable : UIBehaviour
   {
      private Image m_Image;

      public bool interactable { get; set; } = true;

      /// <summary>The target image; unset, the Image on the same GameObject (as the editor assigns it).</summary>
      public Image image { get => m_Image ?? (m_Image = GetComponent<Image>()); set => m_Image = value; }

      public virtual bool IsInteractable() => interactable;
   }

   public class Button : Selectable, ISubmitHandler
   {
      public class ButtonClickedEvent : UnityEvent { }

      public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

      public virtual void OnSubmit(BaseEventData eventData)
      {
         if (IsActive() && IsInteractable()) onClick.Invoke();
      }
   }

   public class Toggle : Selectable, ISubmitHandler
   {
      public bool isOn { get; set; } = true;

      public virtual void OnSubmit(BaseEventData eventData)
      {
         if (IsActive() && IsInteractable()) isOn = !isOn;
      }
   }

   public class Slider : Selectable
   {
      private float m_Value;

      /// <summary>Kept within 0..1 (the slider's default range).</summary>
      public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
   }

   public class InputField : Selectable { }
}
