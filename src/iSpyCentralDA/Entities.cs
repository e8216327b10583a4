/*
 * Entity classes for the data model's tables: accounts, granted access, servers, content, API keys
 * and API permissions. Access and ObjectList each carry a User navigation that Entity Framework
 * Core can fill on first read through an injected lazy loader.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace iSpyCentralDA
{
    public class User
    {
        public int UserID { get; set; }
        public Guid UserIdent { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string EmailAddress { get; set; }
        public string MobileNumber { get; set; }
        public double TimeZone { get; set; }
        public bool EnableReset { get; set; }
        public bool IsActive { get; set; }
        public bool IsAdmin { get; set; }
        public int SMSCredits { get; set; }
        public int AlertsSent { get; set; }
        public string Data { get; set; }
        public bool UseSSL { get; set; }
        public bool Newsletter { get; set; }
    }

    public class Access
    {
        /// <summary>
        /// Null when the entity was built with the public constructor, so User then returns only
        /// what was assigned to it.
        /// </summary>
        private readonly ILazyLoader _lazyLoader;
        private User _user;

        public Access()
        {
        }

        /// <summary>
        /// Entity Framework Core can use this constructor to supply a loader when it materializes
        /// the row, which turns on lazy loading of User.
        /// </summary>
        private Access(ILazyLoader lazyLoader)
        {
            _lazyLoader = lazyLoader;
        }

        public int ID { get; set; }
        public int? UserID { get; set; }
        /// <summary>
        /// This, not UserID, is the foreign key that User follows, as set in the model
        /// configuration.
        /// </summary>
        public int FromUserID { get; set; }
        public string EmailAddress { get; set; }
        public Guid Ident { get; set; }
        public string AccessMask { get; set; }
        public bool ReadOnly { get; set; }

        /// <summary>The account that granted this access.</summary>
        public User User
        {
            // With a loader, the first read fetches the related account and stores it in _user
            // through the ref; without one, the read is a plain field read.
            get { return _lazyLoader == null ? _user : _lazyLoader.Load(this, ref _user); }
            set { _user = value; }
        }
    }

    public class ObjectList
    {
        private readonly ILazyLoader _lazyLoader;
        private User _user;

        public ObjectList()
        {
        }

        private ObjectList(ILazyLoader lazyLoader)
        {
            _lazyLoader = lazyLoader;
        }

        public int ID { get; set; }
        public int UserID { get; set; }
        public int Port { get; set; }
        public string IPAddress { get; set; }
        public string Internal_IPAddress { get; set; }
        public int Internal_Port { get; set; }
        public string ComputerName { get; set; }
        public bool Loopback { get; set; }
        public Guid AuthenticationCode { get; set; }
        public bool IsConnected { get; set; }
        public DateTime LastConnected { get; set; }
        public string OverrideURL { get; set; }
        /// <summary>
        /// Mapped to the column named ObjectList, because a member cannot share its class's name.
        /// </summary>
        public string ObjectList1 { get; set; }

        /// <summary>The server's owner.</summary>
        public User User
        {
            // The related account is matched on UserID by convention, since no key is configured
            // for this navigation.
            get { return _lazyLoader == null ? _user : _lazyLoader.Load(this, ref _user); }
            set { _user = value; }
        }
    }

    public class Content
    {
        public int ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Stored in the column named Content.
        /// </summary>
        public string Content1 { get; set; }
        public string Help { get; set; }
    }

    public class APIAccess
    {
        public int Id { get; set; }
        public int UserID { get; set; }
        public Guid AccessKey { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool Active { get; set; }
        public string Name { get; set; }
    }

    public class APIPermission
    {
        public int Id { get; set; }
        public int APIAccessID { get; set; }
        public int UserID { get; set; }
        public string Token { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
