/*
 * Immutable pair of user name and password handed to a billing-info load, validated once in the
 * constructor.
 */
using System;
namespace QUALAREN {
    public class BillingInfoLoadArgs {
        private readonly String _userName;
        private readonly String _password;

        public BillingInfoLoadArgs(String userName, String password)
        {
            // Null for either argument throws, while empty strings pass through unchanged.
            if (userName == null) throw new ArgumentNullException("userName");
            if (password == null) throw new ArgumentNullException("password");

            _userName = userName;
            _password = password;
        }

        public String UserName
        {
            get { return _userName; }
        }

        public String Password
        {
            get { return _password; }
        }
    }
}
