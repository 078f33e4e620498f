/*
 * Shows recent messages in a child UI Text that survives scene loads. Awake makes the latest
 * instance Instance and hooks Log to Neo.Logging.Logger.OnMessage, which OnDestroy undoes. Dump
 * rebuilds the text from the stored list, and Clear empties both.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Glade.Helper
{
    public class ScreenLog : MonoBehaviour
    {
        public static ScreenLog Instance;

        public int maxLength = 50;

        private Text output;

        private List<object> messages;
        private string log;

        void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            output = GetComponentInChildren<Text>();
            messages = new List<object>();

            Neo.Logging.Logger.OnMessage += Log;
        }

        public void Log(object message)
        {
            messages.Add(message);

            // Past maxLength, the oldest entry and the text through its first newline are dropped,
            // so with 50 the 51st message evicts the first. Each message must end in one newline
            // for the list and the text to stay aligned.
            if (messages.Count > maxLength)
            {
                messages.RemoveAt(0);
                
                log = log.Substring(log.IndexOf("\n") + 1);
            }

            log += message;
            output.text = log;
        }
        
        public void Dump()
        {
            log = "";
            
            // Each message ends with its own newline, as Log keeps them.
            for (int i = 0; i < messages.Count; i++)
            {
                log += messages[i];
            }
            
            output.text = log;
        }

        public void Clear()
        {
            messages.Clear();
            log = "";
            output.text = "";
        }
        
        void OnDestroy()
        {
            Neo.Logging.Logger.OnMessage -= Log;
        }
    }
}
