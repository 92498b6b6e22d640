/*
 * Holds one notification message with its display page, its type and a shown flag.
 */
namespace MyDaltenia
{
    public class Message
    {
        public string MessageContent = "";
        public bool Shown = false;
        public int Page = 0;
        public NotType Type = NotType.Popup;
    }
}
