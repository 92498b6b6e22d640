/*
 * Six support kinds, numbered from 0 in declaration order.
 */
namespace MyDaltenia
{
   public enum SupportType
    {
        SoftwareFail,
        Reminder,
        FollowupInquiry,
        RequestSla,
        SCE,
        WirelessRequest
    }
}
