// Stands in for the platform store's ownership query: the full version is not owned, unless a test's
// own call says so; EngineHost.Reset sets it back to not owned.
using UnityEngine;

namespace StoreStandIn
{
   public static class Store
   {
      private static bool owned;

      static Store()
      {
         EngineHost.Resetting += () => owned = false;
      }

      public static bool IsFullVersionOwned() => owned;

      public static void SetOwnedForTests(bool owned) => Store.owned = owned;
   }
}
