using System;
using System.IO;
using QUALAREN;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	/// <summary>
	/// Settings of the app's place in the desktop rather than of the VPN engine: whether the
	/// status item shows in the menu bar. Kept in a file of the app's data folder.
	/// </summary>
	public class EnvironmentSettings
	{
		#region Fields

		private const string SettingsFileName = "EnvironmentSettings.txt";

		private static readonly Lazy<EnvironmentSettings> _instance = new Lazy<EnvironmentSettings>(() => new EnvironmentSettings());

		private readonly string _settingsFilePath;

		private bool _menuBarExtraShow;

		#endregion

		#region Constructors

		/// <summary>
		/// The menu bar item shows until the user turns it off.
		/// </summary>
		private EnvironmentSettings()
		{
			_settingsFilePath = Path.Combine(ServiceLocator.EnvironmentManager.AppDataPathGet(AppDataManagementType.ManagedByApp), SettingsFileName);

			bool menuBarExtraShow;
			_menuBarExtraShow = !File.Exists(_settingsFilePath) || !bool.TryParse(File.ReadAllText(_settingsFilePath).Trim(), out menuBarExtraShow) || menuBarExtraShow;
		}

		#endregion

		#region Properties

		public static EnvironmentSettings Instance
		{
			get { return _instance.Value; }
		}

		/// <summary>
		/// A new value is saved at once and raises MenuBarExtraShowChanged.
		/// </summary>
		public bool MenuBarExtraShow
		{
			get { return _menuBarExtraShow; }
			set
			{
				if (_menuBarExtraShow == value)
					return;

				_menuBarExtraShow = value;
				File.WriteAllText(_settingsFilePath, value.ToString());
				OnMenuBarExtraShowChanged();
			}
		}

		#endregion

		#region Events

		public event EventHandler MenuBarExtraShowChanged;

		protected virtual void OnMenuBarExtraShowChanged()
		{
			EventHandler handler = MenuBarExtraShowChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		#endregion
	}
}
