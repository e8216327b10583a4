using iSpyCentralDA;

namespace iSpyCentral
{
    public static class BusinessLogic
    {
        /// <summary>
        /// Signs the visitor in when the username and password belong to an active account.
        /// </summary>
        public static bool Login(string username, string password, string ip)
        {
            User u = Shared.CheckLogin(username, password);
            if (u == null)
                return false;

            SessionObject.UserId = u.UserID;
            SessionObject.Username = u.Username;
            SessionObject.EmailAddress = u.EmailAddress;
            SessionObject.IsAdmin = u.IsAdmin;
            SessionObject.AlertsSent = u.AlertsSent;
            SessionObject.SmsCredits = u.SMSCredits;
            SessionObject.Locked = false;
            return true;
        }
    }
}
