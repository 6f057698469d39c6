/*
 * Builds Record objects from file names and URLs, from tagged MP3 and OGG files, from M3U and PLS
 * entries, from audio clips and from other records, and asserts the fields, format, links and info
 * texts that result. It also checks RecordFilter's isFiltering flag, copy constructor, equality
 * and hash code. Data files are copied into a new temp folder per test.
 */
using System;
using System.IO;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using UnityEngine;
using Xunit;
using Record = Crosstales.DJ.Model.Record;

/// <summary>Record (names, formats, tags, sizes, info texts, entries, clips) and RecordFilter.</summary>
public class RecordTests
{
   private readonly string dir;

   public RecordTests()
   {
      EngineHost.Reset();
      dir = TestSupport.NewTempDir();
   }

   private string copy(string data, string name)
   {
      string file = Path.Combine(dir, name);
      File.Copy(TestSupport.Data(data), file);
      return file;
   }

   [Fact]
   public void FileNamesGiveTitleArtistAlbumAndFormat()
   {
      // A four-part name is read as album-year-artist-title, with underscores becoming spaces and
      // words capitalised; the year part is not used, so Year stays 0.
      var four = new Record(copy("rec_plain.mp3", "best_of-1999-some_band-my_song.mp3"));
      Assert.Equal(("My Song", "Some Band", "Best Of", 0), (four.Title, four.Artist, four.Album, four.Year));

      // A three-part name is read as year-artist-title and leaves the album empty.
      var three = new Record("http://host/music/1999-the_band-my_song.ogg");
      Assert.Equal(("My Song", "The Band", ""), (three.Title, three.Artist, three.Album));
      var two = new Record("http://host/some_band-slow.wav");
      Assert.Equal(("Slow", "Some Band"), (two.Title, two.Artist));
      var one = new Record("http://host/just_title.MP3");
      Assert.Equal(("Just Title", ""), (one.Title, one.Artist));

      // The format comes from the extension regardless of case, as .MP3 shows.
      Assert.Equal(AudioFormat.MP3, one.Format);
      Assert.Equal(AudioFormat.OGG, three.Format);
      Assert.Equal(AudioFormat.WAV, two.Format);
      Assert.Equal(AudioFormat.AIFF, new Record("x.aiff").Format);
      Assert.Equal(AudioFormat.S3M, new Record("x.s3m").Format);
      Assert.Equal(AudioFormat.NONE, new Record("notes.txt").Format);

      // Artist and title words are joined with + into the search link.
      Assert.Equal("spotify:search:Some+Band+My+Song", four.SpotifyUrl);
      // For The Band and My Song the lyrics link uses band and mysong.
      Assert.Equal("https://azlyrics.com/lyrics/band/mysong.html", three.LyricsUrl);
      Assert.StartsWith("Title='My Song', Artist='Some Band', Album='Best Of', Genre='', Year='0', Duration='", four.ToShortString());
      Assert.EndsWith("Name='best_of-1999-some_band-my_song.mp3", four.ToShortString());
      Assert.StartsWith("Record {FilePath='", four.ToString());
      Assert.EndsWith("Format='MP3', SpotifyUrl='spotify:search:Some+Band+My+Song'}", four.ToString());
   }

   [Fact]
   public void TagsSizeDurationAndMusicInfo()
   {
      // With tag reading on, the tags replace the a-b name; with size reading on, the file's 1386
      // bytes also give a duration of 1386 / 16384 s.
      var mp3 = new Record(copy("rec_tagged.mp3", "a-b.mp3"), true, true);
      Assert.Equal(("Tag Title", "Tag Artist", "Tag Album", "Jazz", 2001), (mp3.Title, mp3.Artist, mp3.Album, mp3.Genre, mp3.Year));
      Assert.Equal(1386, mp3.FileSize);
      Assert.Equal(1386 / 16384f, mp3.Duration);

      var ogg = new Record(copy("rec_tagged.ogg", "c-d.ogg"), true);
      Assert.Equal(("Ogg Title", "Ogg Artist", "Ogg Album", "Rock", 1999), (ogg.Title, ogg.Artist, ogg.Album, ogg.Genre, ogg.Year));

      string info = mp3.MusicInfo();
      string nl = Environment.NewLine;
      // From the numbers above: 1386 / 1024 ≈ 1.35 KB, 1386 × 8 bits over 1386 / 16384 s = 131072
      // bit/s shown as 131 kbit/s, and under one second shown as 00:00.
      Assert.Equal($"Title:\tTag Title{nl}Artist:\tTag Artist{nl}Album:\tTag Album{nl}Genre:\tJazz{nl}Year:\t2001{nl}Track:\t3/12{nl}" +
                   $"Duration:\t00:00{nl}Size:\t1.35 KB{nl}Bitrate:\t131 kbit/s{nl}Format:\tMP3{nl}File:\ta-b.mp3{nl}", info);
      Assert.Equal($"Title:{nl}Artist:{nl}Album:{nl}Genre:{nl}Year:{nl}Track:{nl}Duration:{nl}Size:{nl}Bitrate:{nl}Format:{nl}File:{nl}", mp3.MusicInfoLabels());
      // With a length of 6, Tag Title and Tag Artist are cut to Tag T... and Tag A....
      Assert.StartsWith($"Tag T...{nl}Tag A...{nl}", mp3.MusicInfo(false, false, 6));

      // A missing file gives no info.
      Assert.Equal(string.Empty, new Record(Path.Combine(dir, "gone.mp3")).MusicInfo());
   }

   [Fact]
   public void RecordsFromEntriesAndClips()
   {
      // The entry's title and length become the record's title and duration; the format still
      // comes from the path's extension.
      var m3u = new Record(new M3UEntry { FilePath = "http://host/x-y.mp3", Title = "From M3U", Length = 42 }, false, false);
      Assert.Equal(("From M3U", 42f), (m3u.Title, m3u.Duration));
      var pls = new Record(new PLSEntry { FilePath = "http://host/x-y.ogg", Title = "From PLS", Length = 7 }, false, false);
      Assert.Equal(("From PLS", 7f, AudioFormat.OGG), (pls.Title, pls.Duration, pls.Format));

      // 16000 samples at 8000 Hz give 2 s; the clip's name is kept as Name and title-cased as
      // Title, and a clip record has no size line.
      AudioClip clip = AudioClip.Create("clip_song", 16000, 1, 8000, false);
      var rec = new Record(clip);
      Assert.Equal(("clip_song", "Clip Song", 2f, AudioFormat.NONE), (rec.Name, rec.Title, rec.Duration, rec.Format));
      Assert.DoesNotContain("Size:", rec.MusicInfo());

      var copy = new Record(m3u);
      Assert.Equal(("From M3U", 42f, "http://host/x-y.mp3"), (copy.Title, copy.Duration, copy.FilePath));
   }

   [Fact]
   public void FilterFlagsAndEquality()
   {
      // A new filter filters nothing; setting any one field, such as YearMax or Genres, turns
      // isFiltering on.
      var filter = new RecordFilter();
      Assert.False(filter.isFiltering);
      Assert.True(new RecordFilter { YearMax = 2000 }.isFiltering);
      Assert.True(new RecordFilter { Genres = "rock" }.isFiltering);

      // The copy constructor gives a filter equal to, and hashing the same as, one built with the
      // same fields.
      var other = new RecordFilter(new RecordFilter { Title = "x", YearMin = 1990 });
      Assert.True(other.isFiltering);
      Assert.Equal(new RecordFilter { Title = "x", YearMin = 1990 }, other);
      Assert.Equal(new RecordFilter { Title = "x", YearMin = 1990 }.GetHashCode(), other.GetHashCode());
      Assert.NotEqual(filter, other);
      Assert.False(filter.Equals("not a filter"));
   }
}
