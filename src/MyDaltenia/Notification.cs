
/*
 * Message kinds and a notification record with non-null defaults: Text type, empty strings, Id 0.
 * SystemMessage wraps one notification.
 */
namespace MyDaltenia
{
    public enum MessageType
    {
        Text,
        Photo,
        Link,
        Normal
    }

    public enum NotType
    {
        Popup, Notification
    }

    public class Notification
    {
        public MessageType Type = MessageType.Text;
        public string Content = "";
        public bool New = false;
        public bool LogedOut = false;
        public long Id = 0;
        public string Url = "";
        public string PhotoUrl = "";
        public string Title = "";
    }

    public class SystemMessage
    {
        public Notification Message = new Notification();
        public bool Public = false;
        public string AnswerTo = "";
        public bool isAnswer = false;
    }
}
