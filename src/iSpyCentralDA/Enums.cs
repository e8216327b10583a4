/*
 * Account outcome codes; aliases share values, so Created, Added and OK are equal.
 */
namespace iSpyCentralDA.Enums
{
    public enum AccountResult
    {
        Created,
        Added = Created,
        OK = Created,
        UsernameExists,
        UserExists = UsernameExists,
        EmailExists,
        MobileExists,
        PhoneExists = MobileExists
    }
}
