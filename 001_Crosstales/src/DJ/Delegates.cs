using Crosstales.DJ.Model;

namespace Crosstales.DJ
{
   /// <summary>The records of a provider or set have changed.</summary>
   public delegate void RecordsChange();

   /// <summary>A provider reports an error.</summary>
   /// <param name="info">Info about the error.</param>
   public delegate void ErrorProvider(string info);

   /// <summary>The current record has changed.</summary>
   /// <param name="record">The new record.</param>
   public delegate void RecordChange(Record record);

   /// <summary>The filter has changed.</summary>
   public delegate void FilterChange();

   /// <summary>The playback of a record has started.</summary>
   public delegate void PlaybackStart(Record record);

   /// <summary>The playback of a record has ended.</summary>
   public delegate void PlaybackEnd(Record record);

   /// <summary>The audio of a record has started.</summary>
   public delegate void AudioStart(Record record);

   /// <summary>The audio of a record has ended.</summary>
   public delegate void AudioEnd(Record record);

   /// <summary>The play time of a record has changed.</summary>
   /// <param name="record">The playing record.</param>
   /// <param name="playtime">Elapsed play time in seconds.</param>
   public delegate void AudioPlayTimeUpdate(Record record, float playtime);

   /// <summary>The buffering of a record has started.</summary>
   public delegate void BufferingStart(Record record);

   /// <summary>The buffering of a record has ended.</summary>
   public delegate void BufferingEnd(Record record);

   /// <summary>The buffering progress of a record has changed.</summary>
   /// <param name="record">The buffered record.</param>
   /// <param name="progress">Progress between 0 and 1.</param>
   public delegate void BufferingProgressUpdate(Record record, float progress);

   /// <summary>An error occurred while a record was played.</summary>
   /// <param name="record">The record.</param>
   /// <param name="info">Info about the error.</param>
   public delegate void ErrorInfo(Record record, string info);

   /// <summary>An event position of a record was reached.</summary>
   public delegate void EventPositionReached(Record record, EventPoint eventPoint);
}
