using Glade.Actors;
using Glade.Items;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.UI {
    /// <summary>
    /// Class for displaying log messages composed of actions, speech, or items used.
    /// </summary>
    public class Chatlog : MonoBehaviour {
        /// <summary>
        /// Oldest entry is removed once the list grows past this, so at most this many entries
        /// exist after each Log call.
        /// </summary>
        public int maxLogs = 50;
        public int maxSpeechLength = 50;
        public ScrollRect ScrollRect;
        public RectTransform Content;

        /// <summary>
        /// Kept in display order; index 0 is the oldest line.
        /// </summary>
        private List<LogEntry> Logs;

        public GameObject LogEntryPrefab;
        public Color32 colorDefault;
        public FontStyles styleDefault;

        public GameObject SpeechBubblePrefab;
        /// <summary>
        /// At most one bubble per actor; the key is removed when its bubble is destroyed.
        /// </summary>
        private Dictionary<Actor, SpeechBubble> ActorSpeechBubbles;
        /// <summary>
        /// The timed removal of each actor's bubble.
        /// </summary>
        private Dictionary<Actor, Coroutine> SpeechBubbleRemovals = new Dictionary<Actor, Coroutine>();

        // for compressing log messages
        private Actor lastActor;
        /// <summary>
        /// Merge state: a new item log replaces the previous line only if that line is the item
        /// log written last and actor, item and type all match it.
        /// </summary>
        private ItemAsset lastItemAsset;
        private int lastItemCount;
        private LogEntry.Type lastLogType;
        private LogEntry lastItemLog;

        /// <summary>
        /// Only these two types can be logged through the item overload; any other type throws on
        /// lookup.
        /// </summary>
        Dictionary<LogEntry.Type, string> LogType = new Dictionary<LogEntry.Type, string>(){
            { LogEntry.Type.PICKED_UP, "picked up" },
            { LogEntry.Type.DROPPED, "dropped" },
        };

        private bool IsOpen;

        void Awake() {
            Logs = new List<LogEntry>();
            ActorSpeechBubbles = new Dictionary<Actor, SpeechBubble>();
        }

        /// <summary>
        /// Create a speech bubble for an actor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="actor"></param>
        /// <param name="duration"></param>
        public void SpeechBubble(string message, Actor actor, float duration=1.5f) {
            // Only this actor's timed removal is cancelled; other actors' bubbles keep theirs.
            if (ActorSpeechBubbles.ContainsKey(actor)) {
                StopCoroutine(SpeechBubbleRemovals[actor]);
                // Passing 0 skips the wait, so the old entry is removed this frame, before the new
                // one is added below.
                StartCoroutine(DestroySpeechBubble(actor, 0));
            }
            var offset = new Vector3(0, 1.5f, -1f);
            // Example: with limit 50, a 60-character message becomes its first 50 characters plus
            // "...".
            if (message.Length >= maxSpeechLength) {
                message = message.Substring(0, maxSpeechLength);
                message += "...";
            }
            var bubbleObject = Instantiate(SpeechBubblePrefab, offset, Quaternion.identity);
            // worldPositionStays false keeps the offset as a local position, so the bubble sits
            // above the actor and moves with it.
            bubbleObject.transform.SetParent(actor.transform, false);
            var bubble = bubbleObject.GetComponent<SpeechBubble>();
            bubble.SetText(message);
            ActorSpeechBubbles.Add(actor, bubble);
            SpeechBubbleRemovals[actor] = StartCoroutine(DestroySpeechBubble(actor, duration));
        }

        private IEnumerator DestroySpeechBubble(Actor actor, float t) {
            if (t > 0) {
                yield return new WaitForSeconds(t);
            }
            Destroy(ActorSpeechBubbles[actor].gameObject);
            ActorSpeechBubbles.Remove(actor);
            SpeechBubbleRemovals.Remove(actor);
            yield return null;
        }

        /// <summary>
        /// Format subsequent item logs to compact log space.
        /// </summary>
        /// <param name="actor"></param>
        /// <param name="itemAsset"></param>
        /// <param name="count"></param>
        /// <param name="type"></param>
        public void Log(Actor actor, ItemAsset itemAsset, int count, LogEntry.Type type) {
            // Only merges while the last line is still visible; once it has faded the count starts
            // fresh.
            if (Logs.Count > 0 &&
                Logs[Logs.Count - 1] == lastItemLog &&
                Logs[Logs.Count - 1].chatlogEntry.Visible &&
                lastActor == actor &&
                lastItemAsset == itemAsset &&
                lastLogType == type) {

                // The old line is destroyed and a new one is written with the running total, e.g.
                // picking up 2 then 3 gives one line "2x" replaced by "5x".
                RemoveLog(Logs[Logs.Count - 1]);
                lastItemCount += count;
            } else {
                lastActor = actor;
                lastItemAsset = itemAsset;
                lastItemCount = count;
                lastLogType = type;
            }
            var message = string.Format("{0} {1} {2}x {3}.",
                actor.displayName,
                LogType[type],
                lastItemCount,
                itemAsset.displayName);
            Log(message);
            lastItemLog = Logs[Logs.Count - 1];
        }

        /// <summary>
        /// Print a line to the Chatlog. Set the style from possible combinations.
        /// Removes the first line of the log when no more lines can be written.
        /// </summary>
        /// <param name="message">Message to write</param>
        public void Log(string message) {
            var log = new LogEntry{message=message, color=colorDefault, style=styleDefault};
            Log(log);
        }

        public void Log(string message, FontStyles style) {
            var log = new LogEntry{message=message, color=colorDefault, style=style};
            Log(log);
        }

        public void Log(string message, Color32 color) {
            var log = new LogEntry{message=message, color=color, style=styleDefault};
            Log(log);
        }

        public void Log(string message, Color32 color, FontStyles style) {
            var log = new LogEntry{message=message, color=color, style=style};
            Log(log);
        }

        public void Log(LogEntry log) {
            log.gameObject = Instantiate(LogEntryPrefab, Content);
            log.chatlogEntry = log.gameObject.GetComponent<ChatlogEntry>();
            log.chatlogEntry.SetText(log.message, log.style);
            log.chatlogEntry.SetTextColor(log.color);
            Logs.Add(log);
            // With the log closed, each new line shows briefly and then fades on its own.
            if (!IsOpen) {
                log.chatlogEntry.FadeOut();
            }
            // Checked after adding, so the list briefly holds maxLogs + 1 before the oldest is
            // dropped.
            if (Logs.Count > maxLogs) {
                RemoveLog(0);
            }
        }

        public void ShowLogs() {
            IsOpen = true;
            foreach(var log in Logs) {
                log.chatlogEntry.FadeIn();
            }
        }

        public void HideLogs() {
            IsOpen = false;
            foreach(var log in Logs) {
                log.chatlogEntry.FadeOut();
            }
        }

        private void RemoveLog(int index) {
            RemoveLog(Logs[index]);
        }

        private void RemoveLog(LogEntry log) {
            log.chatlogEntry.Destroy();
            Logs.Remove(log);
        }
    }
}
