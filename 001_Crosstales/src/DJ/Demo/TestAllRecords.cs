/*
 * Plays every record of a Set in turn through a BasePlayer and counts those that fail, optionally
 * appending each failing record to a file. Start sets the MP3 codec constant and launches verify,
 * which drives playback and waits on flags flipped by the player's event handlers: onAudioStart
 * clears stopped, onAudioEnd sets it, and onErrorInfo sets both stopped and error. The waits rely
 * on those events, which only reach the handlers while the component is enabled.
 */
using System.Collections;
using UnityEngine;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Util;
using System.IO;
using System;

namespace Crosstales.DJ.Demo
{
    /// <summary>Test playback for all records in a set.</summary>
    [HelpURLAttribute("https://www.samplestudio.example/media/data/assets/DJ/api/class_crosstales_1_1_d_j_1_1_demo_1_1_test_all_records.html")]
    public class TestAllRecords : MonoBehaviour
    {
        #region Variables

        /// <summary>Codec to test.</summary>
        public AudioCodec Codec = AudioCodec.MP3_NAudio;

        /// <summary>Current player.</summary>
        public BasePlayer Player;

        /// <summary>Current set.</summary>
        public Set.BaseSet Set;

        /// <summary>File path to write errors.</summary>
        public string ErrorFilePath;

        /// <summary>
        /// Starts true so the first wait loop holds until playback has actually begun.
        /// </summary>
        private bool stopped = true;
        /// <summary>
        /// Ends both wait loops early for the current record and is cleared before the next one;
        /// errorCount is never reset.
        /// </summary>
        private bool error = false;
        private int errorCount;

        #endregion


        #region MonoBehaviour methods

        public void Start()
        {
            // Assigned before the coroutine starts, so it already holds Codec when the first
            // record plays.
            Constants.DEFAULT_CODEC_MP3_WINDOWS = Codec;
            StartCoroutine(verify());
        }

        public void OnEnable()
        {
            if (Player != null)
            {
                Player.OnAudioStart += onAudioStart;
                Player.OnAudioEnd += onAudioEnd;
                Player.OnErrorInfo += onErrorInfo;
            }
        }

        public void OnDisable()
        {
            if (Player != null)
            {
                Player.OnAudioStart -= onAudioStart;
                Player.OnAudioEnd -= onAudioEnd;
                Player.OnErrorInfo -= onErrorInfo;
            }
        }

        #endregion

        #region Private methods

        private IEnumerator verify()
        {
            yield return new WaitForSeconds(3f);
            
            // One 1-second wait object is reused for every pause in the loop.
            WaitForSeconds wait = new WaitForSeconds(1f);

            if (Set != null)
            {
                Debug.Log("Verification started: " + Set.Records.Count);

                foreach (Record record in Set.Records)
                {
                    Player.CurrentRecord = record;
                    Player.Play();

                    // Waits for onAudioStart, or for onErrorInfo, which sets stopped and error and
                    // so ends this loop at once.
                    while (stopped && !error)
                    {
                        yield return null;
                    }

                    // Each record plays for about one second before it is stopped.
                    yield return wait;

                    Player.Stop();

                    // Waits for onAudioEnd; once an error has been recorded for this record, this
                    // wait is skipped.
                    while (!stopped && !error)
                    {
                        yield return null;
                    }

                    yield return wait;
                    // Cleared here so the loops for the next record wait again.
                    error = false;
                }

                // Example: 2 failures among 10 records log "Verification ended: 2/10" and then the
                // error line.
                Debug.Log("Verification ended: " + errorCount + "/" + Set.Records.Count);

                if (errorCount > 0)
                {
                    Debug.LogError("Records with errors found!");
                }
            }
            else
            {
                Debug.LogWarning("'Set' is null!");
            }
        }
        
        #endregion

        #region Event-methods

        private void onAudioStart(Record record)
        {
            stopped = false;
        }

        private void onAudioEnd(Record record)
        {
            stopped = true;
        }

        private void onErrorInfo(Record record, string info)
        {
            Debug.LogWarning("Error: " + record + " - " + info);

            if (!string.IsNullOrEmpty(ErrorFilePath))
            {
                try
                {
                    // Opened in append mode, so the whole run adds one line per failing record. A
                    // write failure is only logged, and the error is still counted below.
                    using (StreamWriter sw = new StreamWriter(ErrorFilePath, true))
                    {
                        sw.WriteLine(record.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("Could not write to file: " + ex);
                }
            }

            stopped = true;
            error = true;
            errorCount++;
        }

        #endregion
    }
}
