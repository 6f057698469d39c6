// Stands in for the thread helper (CielaSpike Thread Ninja): JumpToUnity is a marker object a coroutine
// yields; in a plain coroutine the engine simply resumes it in the next frame.
namespace CielaSpike
{
   public static class Ninja
   {
      public static readonly object JumpToUnity = new object();
   }
}
