/*
 * Two enums; neither assigns explicit values, so Female and Tell are 0.
 */
namespace MyDaltenia
{
    public enum Sex
    {
        Female,
        Male
    }

    public enum PassResetType
    {
        Tell,
        Mobile,
        Auto,
        User
    }
}
