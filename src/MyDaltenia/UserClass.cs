/*
 * Pairs an active flag with a user information record.
 */
namespace MyDaltenia
{
    public class UserClass
    {
         public bool isActive;
        public UserInfo User = new UserInfo();
    }
}
