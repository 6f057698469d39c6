// Stand-in for the Unity engine's Texture2D and ImageConversion.LoadImage: a texture keeps the image file's
// bytes and takes its size from the PNG or JPEG header (no pixels are decoded; nothing is drawn).
namespace UnityEngine
{
   public class Texture2D : Object
   {
      public Texture2D(int width, int height)
      {
         this.width = width;
         this.height = height;
      }

      public int width { get; private set; }

      public int height { get; private set; }

      internal byte[] data;

      /// <summary>Takes the image's size and bytes; false (texture unchanged) for data that is no PNG or JPEG.</summary>
      internal bool Load(byte[] bytes)
      {
         int w = 0, h = 0;
         if (bytes == null) return false;
         if (bytes.Length >= 24 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G'
             && bytes[12] == 'I' && bytes[13] == 'H' && bytes[14] == 'D' && bytes[15] == 'R')
         {
            w = BigEndian(bytes, 16, 4);
            h = BigEndian(bytes, 20, 4);
         }
         else if (bytes.Length >= 4 && bytes[0] == 0xFF && bytes[1] == 0xD8)
         {
            // walk the segments to the first start-of-frame marker (SOF0..SOF15 but DHT, JPG, DAC)
            for (int i = 2; i + 9 < bytes.Length && bytes[i] == 0xFF;)
            {
               byte marker = bytes[i + 1];
               if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
               {
                  h = BigEndian(bytes, i + 5, 2);
                  w = BigEndian(bytes, i + 7, 2);
                  break;
               }
               i += 2 + BigEndian(bytes, i + 2, 2);
            }
         }
         if (w <= 0 || h <= 0) return false;
         width = w;
         height = h;
         data = bytes;
         return true;
      }

      private static int BigEndian(byte[] b, int at, int count)
      {
         int v = 0;
         for (int i = 0; i < count; i++) v = (v << 8) | b[at + i];
         return v;
      }
   }

   public static class ImageConversion
   {
      /// <summary>Loads PNG or JPEG data into the texture, which takes the image's size.</summary>
      public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Load(data);
   }
}
