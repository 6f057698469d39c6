// Stands in for the bundled tag reader (Crosstales.TagLib): hands on to TagLibSharp, whose GetTag gives
// null when the file has no tag of that type (an MPEG file always has both ID3 tags there, maybe empty)
// and whose constructors throw for a file they cannot read. AllTags gives the file's tags combined.
namespace Crosstales.TagLib
{
   public enum TagTypes : uint { Xiph = 1, Id3v1 = 2, Id3v2 = 4, AllTags = 0xFFFFFFFF }

   /// <summary>The tag fields of an audio file.</summary>
   public class Tag
   {
      private readonly global::TagLib.Tag tag;

      internal Tag(global::TagLib.Tag tag) => this.tag = tag;

      public string Title => tag.Title;
      public string FirstPerformer => tag.FirstPerformer;
      public string JoinedPerformers => tag.JoinedPerformers;
      public string Album => tag.Album;
      public string FirstGenre => tag.FirstGenre;
      public uint Year => tag.Year;
      public uint Track => tag.Track;
      public uint TrackCount => tag.TrackCount;

      /// <summary>The file's tag of that type (AllTags: all its tags together), or null.</summary>
      internal static Tag Of(global::TagLib.File file, TagTypes type)
      {
         global::TagLib.Tag tag = type == TagTypes.AllTags ? file.Tag : file.GetTag((global::TagLib.TagTypes)(uint)type);
         return tag == null ? null : new Tag(tag);
      }

      public override string ToString() =>
         $"{GetType().Name} {{Title='{Title}', Performers='{JoinedPerformers}', Album='{Album}', Genre='{FirstGenre}', Year='{Year}', Track='{Track}/{TrackCount}'}}";
   }

   namespace Mpeg
   {
      public class AudioFile
      {
         private readonly global::TagLib.Mpeg.AudioFile file;

         public AudioFile(string path) => file = new global::TagLib.Mpeg.AudioFile(path);

         public Tag GetTag(TagTypes type) => Tag.Of(file, type);
      }
   }

   namespace Ogg
   {
      public class File
      {
         private readonly global::TagLib.Ogg.File file;

         public File(string path) => file = new global::TagLib.Ogg.File(path);

         public Tag GetTag(TagTypes type) => Tag.Of(file, type);
      }
   }

   namespace Aiff
   {
      public class File
      {
         private readonly global::TagLib.Aiff.File file;

         public File(string path) => file = new global::TagLib.Aiff.File(path);

         public Tag GetTag(TagTypes type) => Tag.Of(file, type);
      }
   }
}
