// Stand-in for the Unity engine's script attributes (inspector and editor hints): they carry their
// values and change nothing at run time.
using System;

namespace UnityEngine
{
   /// <summary>
   /// Unlike Unity's PropertyAttribute, this stub has no order property for setting the order in
   /// which several decorator drawers are drawn.
   /// </summary>
   public abstract class PropertyAttribute : Attribute { }

   [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
   public class HeaderAttribute : PropertyAttribute
   {
      public readonly string header;

      public HeaderAttribute(string header) => this.header = header;
   }

   [AttributeUsage(AttributeTargets.Field)]
   public class TooltipAttribute : PropertyAttribute
   {
      public readonly string tooltip;

      public TooltipAttribute(string tooltip) => this.tooltip = tooltip;
   }

   [AttributeUsage(AttributeTargets.Field)]
   public sealed class RangeAttribute : PropertyAttribute
   {
      public readonly float min;
      public readonly float max;

      public RangeAttribute(float min, float max)
      {
         this.min = min;
         this.max = max;
      }
   }

   [AttributeUsage(AttributeTargets.Field)]
   public sealed class SerializeField : Attribute { }

   [AttributeUsage(AttributeTargets.Field)]
   public sealed class HideInInspector : Attribute { }

   [AttributeUsage(AttributeTargets.Class)]
   public sealed class ExecuteInEditMode : Attribute { }

   [AttributeUsage(AttributeTargets.Class)]
   public sealed class HelpURLAttribute : Attribute
   {
      public readonly string URL;

      public HelpURLAttribute(string url) => URL = url;
   }
}
