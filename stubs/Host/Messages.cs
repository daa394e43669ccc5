// Stand-in for the host IDE: messages, message storage per category and a message service, both recording what they get.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.Core.Messages
{
    public enum Severity { Text = 0, Information = 1, Warning = 2, Error = 3 }

    public interface IMessage
    {
        Severity Severity { get; }
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        long Position { get; }
        short PositionOffset { get; }
        short Length { get; }
        string Text { get; }
    }

    public interface IMessageCategory { }

    public interface IMessageStorage
    {
        void AddMessage(IMessageCategory category, IMessage message);
    }

    public interface IMessageServiceWithKeys
    {
        void Error(string message, string key);
        void Error(string message, string key, Exception exception);
    }

    public class MessageStorageMessage
    {
        public MessageStorageMessage(int projectHandle, Guid objectGuid, string text, int severity, long position, short positionOffset, short length)
        {
            ProjectHandle = projectHandle; ObjectGuid = objectGuid; Text = text; SeverityInt = severity;
            Position = position; PositionOffset = positionOffset; Length = length;
        }
        public int ProjectHandle { get; }
        public Guid ObjectGuid { get; }
        public string Text { get; }
        public int SeverityInt { get; }
        public long Position { get; }
        public short PositionOffset { get; }
        public short Length { get; }
    }

    public class BuildMessageCategory : IMessageCategory
    {
        public override string ToString() => "Build";
    }

    public class RecordingMessageStorage : IMessageStorage
    {
        public List<KeyValuePair<IMessageCategory, IMessage>> Messages { get; } = new List<KeyValuePair<IMessageCategory, IMessage>>();
        public void AddMessage(IMessageCategory category, IMessage message) { lock (Messages) Messages.Add(new KeyValuePair<IMessageCategory, IMessage>(category, message)); }
        public IList<IMessage> GetMessages(IMessageCategory category) { lock (Messages) return Messages.Where(m => m.Key == category).Select(m => m.Value).ToList(); }
        public void Clear() { lock (Messages) Messages.Clear(); }
    }

    public class RecordedError
    {
        public RecordedError(string message, string key) { Message = message; Key = key; }
        public string Message { get; }
        public string Key { get; }
    }

    public class RecordingMessageService : IMessageServiceWithKeys
    {
        public List<RecordedError> Errors { get; } = new List<RecordedError>();
        public void Error(string message, string key) => Error(message, key, null);
        public void Error(string message, string key, Exception exception) { lock (Errors) Errors.Add(new RecordedError(message, key)); }
    }
}
