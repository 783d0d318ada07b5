/*
 * Describes the caller of a request: name and ids, claim and flag sequences, three independent
 * role booleans, live share details, a license status mode and a message. Only the user name can
 * come from an ApplicationUser; all other state is filled in property by property. Nothing keeps
 * IsLiveshare in step with LiveShareId or stops IsUser and IsRoot from both being true.
 */
using System.Collections.Generic;
using Seldevel.Licensing;

namespace SharedWebAPI.Models
{
    [global::System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class ServiceUser
    {
        private IEnumerable<string> _claims;
        private IEnumerable<string> _flags;
        private string _username;
		private string _message;
		private string _liveShareId;
		private LiveShareType _liveShareType;
		private bool _isLiveshare;
		private bool _isUser;
		private bool _isRoot;
        private LicenseStatusMode _licenseMode;
		private string _accountId;
		private string _userId;
		private string _name;

		/// <summary>
		/// Leaves every field at its default: null strings and sequences, false booleans and the
		/// zero value of each enum.
		/// </summary>
		public ServiceUser()
		{ }

		/// <summary>
		/// Copies only UserName; a null authUser gives the same result as the parameterless
		/// constructor rather than throwing.
		/// </summary>
		public ServiceUser(ApplicationUser authUser)
		{
			if (authUser != null)
			{
				Username = authUser.UserName;
			}
		}

        /// <summary>
        /// The stored sequence is returned as given, so if a deferred query is assigned, every
        /// enumeration runs it again.
        /// </summary>
        public IEnumerable<string> Claims
        {
            get
            {
                return _claims;
            }
            set
            {
                _claims = value;
            }
        }
        public IEnumerable<string> Flags
        {
            get
            {
                return _flags;
            }
            set
            {
                _flags = value;
            }
        }
        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
            }
        }
		public string Message
		{
			get
			{
				return _message;
			}
			set
			{
				_message = value;
			}
		}
		public string LiveShareId
		{
			get
			{
				return _liveShareId;
			}
			set
			{
				_liveShareId = value;
			}
		}
		public LiveShareType LiveShareType
		{
			get
			{
				return _liveShareType;
			}
			set
			{
				_liveShareType = value;
			}
		}
		public bool IsLiveshare
		{
			get
			{
				return _isLiveshare;
			}
			set
			{
				_isLiveshare = value;
			}
		}
		public bool IsUser
		{
			get
			{
				return _isUser;
			}
			set
			{
				_isUser = value;
			}
		}
		public bool IsRoot
		{
			get
			{
				return _isRoot;
			}
			set
			{
				_isRoot = value;
			}
		}
        public LicenseStatusMode LicenseMode
        {
            get
            {
                return _licenseMode;
            }
            set
            {
                _licenseMode = value;
            }
        }

		public string AccountId
		{
			get
			{
				return _accountId;
			}
			set
			{
				_accountId = value;
			}
		}

		public string UserId
		{
			get
			{
				return _userId;
			}
			set
			{
				_userId = value;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
	}
}
