/*
 * Collects messages raised during processing so they can be handed to clients, and tracks the most
 * severe level seen. Add stores each message with the application folder path masked, raises
 * WorstLevel when the new level compares higher, and forwards the unmasked text to an optional
 * callback. Merge replays another collection through Add, so the callback fires again for the
 * merged messages.
 */
using System.Collections.Generic;
using System.Linq;
using VelroLor.DataManager.Lib;
using VelroLor.DataManager.Lib.Message;
using VelroLor.Edm.Constants;

namespace VelroLor.Edm.Service
{
    /// <summary>
    /// encapsilate any messages sent during processing for passing to clients
    /// </summary>
    public class ExportMessages
    {
        public class MessageObject
        {
            public MessageLevel Level {get;set;}
            public string Message { get; set; }
        }

        private readonly BaseMessageClass.Messager _messager;
        /// <summary>
        /// Public and mutable; entries appended straight to this list do not update WorstLevel and
        /// do not reach the callback.
        /// </summary>
        public readonly List<MessageObject> Messages = new List<MessageObject>();

        public ExportMessages(BaseMessageClass.Messager messenger = null)
        {
            _messager = messenger;
            this.WorstLevel = MessageLevel.Success;
        }

        public MessageLevel WorstLevel { get; private set; }

        public void Add(MessageLevel level,string message)
        {
            if(level.CompareTo(this.WorstLevel) > 0) this.WorstLevel = level;
            this.Messages.Add(new MessageObject{Level = level,Message = message.Replace(FileConstants.FolderApp,"<AppFolder>")});
            if(_messager != null) _messager(level,message);
        }

        public void Merge(ExportMessages messages)
        {
            if(messages !=  null && messages.Messages.Count > 0) 
                foreach (var message in messages.Messages) Add(message.Level,message.Message);
        }

        public override string ToString()
        {
            return string.Join("\n\n", Messages.Select(message => message.Message).ToArray());
        }
    }
}
