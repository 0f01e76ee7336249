/*
 * Holds a chat log and a flag for unread messages, both exposed as plain properties over backing
 * fields.
 */
using System.Collections.Generic;

namespace PrileTia.Endgods.Domain
{       
    public class ChatInfo
    {
        /// <summary>
        /// Starts with no new messages and an empty list, so ChatLog is non-null until a caller
        /// assigns another value.
        /// </summary>
        public ChatInfo()
        {
            this.NewMsg = false;
            this.ChatLog = new List<ChatLogEntry>();
        }
    
        #region Member variables

        private  bool      fieldNewMsg;
        private  List<ChatLogEntry>    fieldChatLog;

        #endregion
        
        #region Getters and Setters

        public bool NewMsg
        {
            get { return this.fieldNewMsg; }
            set { this.fieldNewMsg = value; }
        }
    
        public List<ChatLogEntry> ChatLog
        {
            get { return this.fieldChatLog; }
            set { this.fieldChatLog = value; }
        }
    
        #endregion
    }    
}
