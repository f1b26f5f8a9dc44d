// Stand-in for the VelroLor cloud client library: message levels, the messager callback and the timing message.
using System;
using System.Diagnostics;

namespace VelroLor.DataManager.Lib.Message
{
    /// <summary>Ordered from least to most severe.</summary>
    public enum MessageLevel
    {
        Debug,
        Info,
        Success,
        Ok,
        Warn,
        Warning,
        Error,
        Abort,
    }

    public abstract class BaseMessageClass
    {
        public delegate void Messager(MessageLevel level, string message);

        private readonly Messager _messager;

        protected BaseMessageClass(Messager messager)
        {
            _messager = messager;
        }

        protected void Message(MessageLevel level, string message)
        {
            if (_messager != null) _messager(level, message);
        }
    }

    /// <summary>Logs the text when made and "text: completed in elapsed" when disposed.</summary>
    public class MessageTimeTaken : BaseMessageClass, IDisposable
    {
        private readonly string _text;
        private readonly MessageLevel _level;
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        private bool _disposed;

        public MessageTimeTaken(Messager messager, string text, MessageLevel level) : base(messager)
        {
            _text = text;
            _level = level;
            Message(level, text);
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            Message(_level, string.Format("{0}: completed in {1}", _text, _watch.Elapsed));
        }
    }
}
