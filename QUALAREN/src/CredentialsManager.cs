/*
 * Keeps a user name and a password in protected form, mirrors both into the settings provider
 * while persistence is on, and raises an event when either changes. The constructor repairs the
 * persisted settings first and only then loads name, password and flag from the provider, so the
 * starting values reflect the repaired state. Turning PersistCredentials on or off writes the flag
 * and then either copies the current values to the provider or blanks them there.
 * AuthenticationInfoRequest and AuthenticationInfoRequestCancel only raise events, while
 * AuthenticationInfoProvide validates its input, stores it and then signals.
 */
using System;
using System.Linq;
using ELDERIA;

namespace QUALAREN
{
	public class CredentialsManager
	{
		#region fields

		/// <summary>
		/// Minimum name length, enforced only when UserNameValidate is called with
		/// useConstraintLengthMin set to true.
		/// </summary>
		const int UserNameLengthMin = 3;
		const int UserNameLengthMax = 32;

		const int PasswordLengthMin = 1;
		const int PasswordLengthMax = Int32.MaxValue;

		private readonly ISettingsProvider _settingsProvider;

		/// <summary>
		/// While true, each change to the user name or password is also written to the settings
		/// provider.
		/// </summary>
		private bool _persistCredentials;

		private string _userName = String.Empty;
		private string _encryptedPassword = String.Empty;

		#endregion fields

		#region constructors

		public CredentialsManager(ISettingsProvider settingsProvider)
		{
			if (settingsProvider == null)
			{
				throw new ArgumentNullException("settingsProvider");
			}

			_settingsProvider = settingsProvider;
			// Runs before the values are read, so a saved flag with an empty stored name or
			// password is cleared first, and such settings load as not persisted.
			CheckAndFixPersistedSettings();
			_userName = _settingsProvider.UserName;
			_encryptedPassword = _settingsProvider.Password;
			_persistCredentials = _settingsProvider.IsLoginInfoSaved;
		}


		#endregion constructors

		#region properties

		public string UserName
		{
			get { return _userName; }
			set
			{
				// Setting the current value again does nothing, so UsernameChanged fires only on a
				// real change.
				if (!_userName.Equals(value))
				{
					_userName = value;

					if (_persistCredentials)
					{
						_settingsProvider.UserName = _userName;
					}

					OnUsernameChanged(EventArgs.Empty);
				}
			}
		}

		public String EncryptedPassword
		{
			get { return _encryptedPassword; }
			set
			{
				// Same pattern as UserName: the stored form reaches the provider only while
				// persistence is on.
				if (!_encryptedPassword.Equals(value))
				{
					_encryptedPassword = value;

					if (_persistCredentials)
					{
						_settingsProvider.Password = _encryptedPassword;
					}

					OnPasswordEncryptedChanged(EventArgs.Empty);
				}
			}
		}

		public bool PersistCredentials
		{
			get { return _persistCredentials; }
			set
			{
				if (!_persistCredentials.Equals(value))
				{
					_persistCredentials = value;

					// The flag is written first. Turning it on copies the in-memory values to the
					// provider, and turning it off blanks the stored values but keeps the
					// in-memory ones.
					_settingsProvider.IsLoginInfoSaved = _persistCredentials;

					if (_persistCredentials)
					{
						_settingsProvider.UserName = _userName;
						_settingsProvider.Password = _encryptedPassword;
					}
					else
					{
						_settingsProvider.UserName = String.Empty; ;
						_settingsProvider.Password = String.Empty;
					}
				}
			}
		}

		#endregion properties

		#region events

		public event EventHandler UsernameChanged;

		private void OnUsernameChanged(EventArgs args)
		{
			var handler = UsernameChanged;

			if (handler != null)
			{
				handler(this, args);
			}
		}

		public event EventHandler PasswordEncryptedChanged;

		private void OnPasswordEncryptedChanged(EventArgs args)
		{
			var handler = PasswordEncryptedChanged;

			if (handler != null)
			{
				handler(this, args);
			}
		}

		public event EventHandler AuthenticationInfoRequested;

		private void OnAuthenticationInfoRequested(EventArgs args)
		{
			var handler = AuthenticationInfoRequested;

			if (handler != null)
			{
				handler(this, args);
			}
		}

		public event EventHandler AuthenticationInfoProvided;

		private void OnAuthenticationInfoProvided(EventArgs args)
		{
			var handler = AuthenticationInfoProvided;

			if (handler != null)
			{
				handler(this, args);
			}
		}

		public event EventHandler AuthenticationInfoRequestCancelled;

		private void OnAuthenticationInfoRequestCancelled(EventArgs args)
		{
			var handler = AuthenticationInfoRequestCancelled;

			if (handler != null)
			{
				handler(this, args);
			}
		}

		#endregion events

		#region methods

		public void PasswordSet(string value)
		{
			// The plain text goes through PasswordProtector, and only the result is kept. The
			// EncryptedPassword setter then handles persistence and the change event.
			EncryptedPassword = PasswordProtector.EncryptPassword(value);
		}

		public string PasswordGet()
		{
			return PasswordProtector.DecryptPassword(EncryptedPassword);
		}

		/// <summary>
		/// Initiates a request to get authentication info.
		/// </summary>
		public void AuthenticationInfoRequest()
		{
			OnAuthenticationInfoRequested(EventArgs.Empty);
		}

		/// <summary>
		/// Provides authentication info
		/// </summary>
		/// <param name="username">The username.</param>
		/// <param name="password">The unencrypted password.</param>
		/// <exception cref="System.ArgumentException">Username value cannot be null or empty string.
		/// or
		/// Password value cannot be null or empty string.
		/// or
		/// Username is not valid.
		/// or
		/// Password is not valid.</exception>
		public void AuthenticationInfoProvide(string username, string password)
		{
			if (String.IsNullOrEmpty(username))
			{
				throw new ArgumentException("Username value cannot be null or empty string.");
			}

			if (String.IsNullOrEmpty(password))
			{
				throw new ArgumentException("Password value cannot be null or empty string.");
			}

			// Called with false, so the three-character minimum is not checked here: "ab" passes,
			// while "a-b" fails on the hyphen.
			bool userNameValid = UserNameValidate(username, false);
			if (!userNameValid)
			{
				throw new ArgumentException("Username is not valid.");
			}

			bool passwordValid = PasswordValidate(password, false);
			if (!passwordValid)
			{
				throw new ArgumentException("Password is not valid.");
			}

			// The name is set before the password, so UsernameChanged fires before
			// PasswordEncryptedChanged, and AuthenticationInfoProvided fires last.
			UserName = username;
			PasswordSet(password);

			OnAuthenticationInfoProvided(EventArgs.Empty);
		}

		public void AuthenticationInfoRequestCancel()
		{
			OnAuthenticationInfoRequestCancelled(EventArgs.Empty);
		}

		public static bool UserNameValidate(string userName, bool useConstraintLengthMin)
		{
			// Each character must be a letter or digit and the length at most 32. With the flag
			// set, a name must also have at least 3 characters.
			bool result = userName.All(Char.IsLetterOrDigit) &&
				(!useConstraintLengthMin || userName.Length >= UserNameLengthMin) &&
				userName.Length <= UserNameLengthMax;

			return result;
		}

		public static bool PasswordValidate(string password, bool useConstraintLengthMin)
		{
			bool result = (!useConstraintLengthMin || (password.Length >= PasswordLengthMin)) && password.Length <= PasswordLengthMax;

			return result;
		}

		#region helper

		private void CheckAndFixPersistedSettings()
		{
			// Saved login info with an empty name or password has its flag and auto connect turned
			// off, but the stored values stay. When nothing is saved, the stored values are
			// blanked and auto connect is turned off.
			if (_settingsProvider.IsLoginInfoSaved)
			{
				if (String.IsNullOrEmpty(_settingsProvider.UserName) || String.IsNullOrEmpty(_settingsProvider.Password))
				{
					_settingsProvider.IsLoginInfoSaved = false;
					_settingsProvider.IsAutoConnect = false;
				}
			}
			else
			{
				_settingsProvider.UserName = String.Empty;
				_settingsProvider.Password = String.Empty;
				_settingsProvider.IsAutoConnect = false;
			}
		}

		#endregion helper

		#endregion methods
	}
}
