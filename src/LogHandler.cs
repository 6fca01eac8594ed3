/*
 * Shows timed messages in a UI Text. AddMessage stores each message with an expiry of Time.time
 * plus its duration and redraws the text. Update drops expired messages and redraws only when
 * something was removed. Example: a message added at 10 s with a duration of 3 s disappears on the
 * first frame after 13 s.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Metro2 {
    public class LogMessage {
        public string msg;
        public float expirationTime;

        public LogMessage(string msg, float expirationTime) {
            this.msg = msg;
            this.expirationTime = expirationTime;
        }
    }

    public class LogHandler : MonoBehaviour {
        private static LogHandler _instance;
        public static LogHandler instance {
            get {
                if(_instance == null) _instance = FindObjectOfType<LogHandler>();
                return _instance;
            }
        }

        List<LogMessage> messageQueue;

        public Text logText;

        void Start() {
            // The list is created both here and in AddMessage, because AddMessage can be called
            // before Start has run.
            if(messageQueue == null) messageQueue = new List<LogMessage>();
            logText.text = string.Empty;
        }

        void Update() {
            if(messageQueue.RemoveAll((i) => i.expirationTime < Time.time) > 0) UpdateLogText();
        }

        public void AddMessage(string msg, float time) {
            if(messageQueue == null) messageQueue = new List<LogMessage>();
            messageQueue.Add(new LogMessage(msg, Time.time + time));
            UpdateLogText();
        }

        void UpdateLogText() {
            if(logText == null) return;
            logText.text = string.Empty;
            for(int i = 0; i < messageQueue.Count; i++) {
                // Messages are joined by newlines with none after the last, and they are shown in
                // the order they were added.
                if(i < messageQueue.Count - 1) {
                    logText.text += messageQueue[i].msg + "\n";
                } else {
                    logText.text += messageQueue[i].msg;
                }
            }
        }
    }
}
