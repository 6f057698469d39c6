// Stand-in for the Unity engine's Renderer and Material: each renderer has its own material with the
// main texture's offset and scale (nothing is drawn); new Material(source) copies one.
namespace UnityEngine
{
   public class Material : Object
   {
      internal Material() { }

      public Material(Material source)
      {
         mainTextureOffset = source.mainTextureOffset;
         mainTextureScale = source.mainTextureScale;
      }

      public Vector2 mainTextureOffset { get; set; } = Vector2.zero;

      public Vector2 mainTextureScale { get; set; } = Vector2.one;
   }

   public class Renderer : Component
   {
      [System.NonSerialized] private Material instance;

      /// <summary>This renderer's own material.</summary>
      public Material material { get => instance ??= new Material(); set => instance = value; }
   }
}
