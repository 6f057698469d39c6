using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

namespace Crosstales.Common.Util
{
   /// <summary>Helper-class for XML.</summary>
   public static class XmlHelper
   {
      /// <summary>Serialize an object to a XML-file.</summary>
      /// <param name="obj">Object to serialize.</param>
      /// <param name="filename">File name of the XML.</param>
      public static void SerializeToFile<T>(T obj, string filename)
      {
         if (obj == null)
            throw new ArgumentNullException(nameof(obj));

         if (string.IsNullOrEmpty(filename))
            throw new ArgumentNullException(nameof(filename));

         try
         {
            XmlSerializer xs = new XmlSerializer(obj.GetType());

            using (StreamWriter writer = new StreamWriter(filename, false, new UTF8Encoding(false)))
            {
               xs.Serialize(writer, obj);
            }
         }
         catch (Exception ex)
         {
            Debug.LogError("Could not serialize the object to a file: " + ex);
         }
      }

      /// <summary>Deserialize a XML-file to an object.</summary>
      /// <param name="filename">XML-file of the object</param>
      /// <param name="skipBOM">Skip BOM (default: false, optional)</param>
      /// <returns>Object, or the default of T if the file could not be read.</returns>
      public static T DeserializeFromFile<T>(string filename, bool skipBOM = false)
      {
         if (string.IsNullOrEmpty(filename))
            throw new ArgumentNullException(nameof(filename));

         try
         {
            if (File.Exists(filename))
            {
               string data = File.ReadAllText(filename);

               if (skipBOM && data.Length > 0 && data[0] == '\uFEFF')
                  data = data.Substring(1);

               XmlSerializer xs = new XmlSerializer(typeof(T));

               using (StringReader reader = new StringReader(data))
               {
                  return (T)xs.Deserialize(reader);
               }
            }

            Debug.LogError("File does not exist: " + filename);
         }
         catch (Exception ex)
         {
            Debug.LogError("Could not deserialize the object from a file: " + ex);
         }

         return default;
      }
   }
}
