using System.Collections.Generic;
using UnityEngine;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;

namespace Crosstales.DJ.Tool
{
   /// <summary>Raises an event when the player passes an event position of its record.</summary>
   public class Eventer : MonoBehaviour
   {
      #region Variables

      /// <summary>Player to watch.</summary>
      [Tooltip("Player to watch.")]
      public BasePlayer Player;

      /// <summary>Event positions, each raised once per record.</summary>
      [Tooltip("Event positions, each raised once per record.")]
      public EventPoint[] EventPoints;

      /// <summary>Points already raised for the current record.</summary>
      private readonly HashSet<EventPoint> reached = new HashSet<EventPoint>();

      #endregion


      #region Events

      /// <summary>An event position of the current record was reached.</summary>
      public event EventPositionReached OnEventPositionReached;

      #endregion


      #region MonoBehaviour methods

      public void OnEnable()
      {
         if (Player != null)
         {
            Player.OnAudioStart += onAudioStart;
         }
      }

      public void OnDisable()
      {
         if (Player != null)
         {
            Player.OnAudioStart -= onAudioStart;
         }
      }

      public void Update()
      {
         if (Player != null && EventPoints != null && Player.isAudioPlaying)
         {
            foreach (EventPoint point in EventPoints)
            {
               if (point != null && !reached.Contains(point) && isPassed(point))
               {
                  reached.Add(point);
                  onEventPositionReached(Player.CurrentRecord, point);
               }
            }
         }
      }

      #endregion


      #region Private methods

      /// <summary>Compares the player's position with the point in the point's mode.</summary>
      private bool isPassed(EventPoint point)
      {
         switch (point.Mode)
         {
            case PointMode.PERCENT:
               return Player.Position >= point.EventPosition;
            case PointMode.SAMPLES:
               return Player.SamplePosition >= point.EventSamplePosition;
            default:
               return Player.Elapsed >= point.EventTimePosition;
         }
      }

      /// <summary>Each start of a record arms all points again.</summary>
      private void onAudioStart(Record record)
      {
         reached.Clear();
      }

      #endregion


      #region Event-trigger methods

      protected virtual void onEventPositionReached(Record record, EventPoint eventPoint)
      {
         if (Util.Config.DEBUG)
         {
            Debug.Log("onEventPositionReached: " + record + " - " + eventPoint);
         }

         if (OnEventPositionReached != null)
         {
            OnEventPositionReached(record, eventPoint);
         }
      }

      #endregion
   }
}
