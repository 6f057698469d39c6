// Stands in for the platform store's ownership query: the full version is never owned here.
namespace StoreStandIn
{
   public static class Store
   {
      public static bool IsFullVersionOwned() => false;
   }
}
