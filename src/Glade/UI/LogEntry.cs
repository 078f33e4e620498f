/*
 * Holds the text, color, font style and display objects of one log line, along with the kinds of
 * log entry.
 */
using TMPro;
using UnityEngine;

namespace Glade.UI
{
    public class LogEntry
    {
        public string message;
        public Color32 color;
        public FontStyles style;
        public GameObject gameObject;
        public ChatlogEntry chatlogEntry;

        public enum Type
        {
            _STRING,
            PICKED_UP,
            DROPPED
        }
    }
}
