// Stand-in for the Unity engine's SceneManager: loads the scenes the host registered with
// EngineHost.RegisterScene (the current scene's objects are destroyed, then the scene is built; during a
// frame the load happens at its end, as the engine loads in the next frame).
namespace UnityEngine.SceneManagement
{
   public struct Scene
   {
      internal Scene(string name, int buildIndex)
      {
         this.name = name;
         this.buildIndex = buildIndex;
      }

      public string name { get; }

      public int buildIndex { get; }
   }

   public static class SceneManager
   {
      public static void LoadScene(int sceneBuildIndex) => EngineHost.LoadScene(sceneBuildIndex);

      public static Scene GetActiveScene() => EngineHost.ActiveScene;
   }
}
