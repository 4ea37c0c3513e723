/*
 * Connects a server pop-up button to an IServerService in both directions. ServerItemDataInit
 * flattens the service's groups into entries: two fixed random entries first, then for each group
 * a header entry if it has several servers, followed by its servers. ServerListPopulate wraps
 * these entries in ServerMenuItem objects, ServerSelected writes the user's choice back to the
 * service, and ServerSelectedChanged moves the pop-up to whatever the service currently has
 * selected. Random and RandomCustom entries are matched by type, and every other entry is matched
 * by Id, with group and server Ids sharing one lookup.
 */
using QUALAREN;
using QUALAREN.Services;
using MonoMac.AppKit;
using Nornevik.IXRIRA.ProVpn.UI.Properties;
using ELDERIA;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	public static class ViewDashboardHelper
	{
		/// <summary>
		/// Selects the entry for the service's current mode or server, and throws with the searched
		/// Id or mode name when none matches. Every menu item must be a ServerMenuItem, as
		/// ServerListPopulate ensures, or the Cast throws.
		/// </summary>
		public static void ServerSelectedChanged(NSPopUpButton popUpButton, IServerService serverService)
		{
			if (popUpButton == null)
			{
				throw new ArgumentNullException("popUpButton");
			}

			if (serverService == null)
			{
				throw new ArgumentNullException("serverManager");
			}

			var predicate = ServerItemDataPredicateGet(serverService);
            // FirstOrDefault takes the first match, so if a group and a server share an Id, the
            // entry listed earlier is selected.
            ServerMenuItem item = popUpButton.Items().Cast<ServerMenuItem>().FirstOrDefault(item1 => predicate.Invoke(item1.ServerItemData));

			if (item == null)
			{
				string title, value;
				if (serverService.ServerSelectionMode == ServerSelectionMode.Manual)
				{
					title = "id";
					value = serverService.ServerProviderSelected.Id;
				}
				else
				{
					title = "type";
					value = serverService.ServerSelectionMode.ToString();
				}

				throw new InvalidOperationException(string.Format("Server items data do not contains element with {0} = \"{1}\".", title, value));
			}

			popUpButton.SelectItem(item);
		}

		public static void ServerListPopulate(NSPopUpButton popUpButton, IServerService serverService)
		{
			if (popUpButton == null)
			{
				throw new ArgumentNullException("popUpButton");
			}

			if (serverService == null)
			{
				throw new ArgumentNullException("serverManager");
			}

			// Reads the current selection before RemoveAllItems clears the menu. After rebuilding,
			// that selection is restored by Id only if an entry with that Id still exists.
			var serverMenuItem = popUpButton.SelectedItem as ServerMenuItem;

			popUpButton.RemoveAllItems();

			var serverItemsData = ServerItemData.ServerItemDataInit(serverService.Groups);
			foreach (var serverItemData in serverItemsData)
			{
                popUpButton.Menu.AddItem(new ServerMenuItem(serverItemData));
			}

			if (serverMenuItem != null)
			{
				var id = serverMenuItem.ServerItemData.Id;
                var item = popUpButton.Items().Cast<ServerMenuItem>().FirstOrDefault(mItem => mItem.ServerItemData.Id == id);

				if (item != null)
				{
					popUpButton.SelectItem(item);
				}
			}
		}

		public static void ServerSelected(NSPopUpButton popUpButton, IServerService serverService)
		{
			if (popUpButton == null)
			{
				throw new ArgumentNullException("popUpButton");
			}

			if (serverService == null)
			{
				throw new ArgumentNullException("serverManager");
			}

			// Uses an "as" cast, so a selected item of another type is reported with the same
			// exception as having no selection.
			var serverMenuItem = popUpButton.SelectedItem as ServerMenuItem;
			if (serverMenuItem == null)
			{
				throw new InvalidOperationException("There is no selected server item or item has wrong type");
			}

			var serverItemData = serverMenuItem.ServerItemData;
			// The Random entry maps to Random mode; only group and server entries select by
			// Id, which also covers group Ids.
			if (serverItemData.Type == ServerItemType.Random)
			{
				serverService.ServerSelectionModeSet(ServerSelectionMode.Random);
			}
			else if (serverItemData.Type == ServerItemType.RandomCustom)
			{
				serverService.ServerSelectionModeSet(ServerSelectionMode.RandomCustom);
			}
			else
			{
				serverService.ServerSelect(serverItemData.Id);
			}
		}

		/// <summary>
		/// Reads the Id once here, so the returned predicate keeps matching the server that was
		/// selected at this moment even if the service's selection changes later.
		/// </summary>
		static Func<ServerItemData, bool> ServerItemDataPredicateGet(IServerService serverService)
		{
			if (serverService == null)
			{
				throw new ArgumentNullException("serverManager");
			}

			Func<ServerItemData, bool> predicate;
			if (serverService.ServerSelectionMode == ServerSelectionMode.Random)
			{
                predicate = item => item.Type == ServerItemType.Random;
			}
			else if (serverService.ServerSelectionMode == ServerSelectionMode.RandomCustom)
			{
                predicate = item => item.Type == ServerItemType.RandomCustom;
			}
			else
			{
				var id = serverService.ServerProviderSelected.Id;
                predicate = item => item.Id == id;
			}

			return predicate;
		}
	}

	public class ServerItemData
	{
		private readonly ServerItemType _type;
		private readonly string _id;
		private readonly string _title;
		private readonly string _imageCode;

		/// <summary>
		/// Id and Title are required; ImageCode may be null, as it is for the random entries and
		/// the group headers.
		/// </summary>
		public ServerItemData(string id, string title, string imageCode, ServerItemType type)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id");
			}

			if (title == null)
			{
				throw new ArgumentNullException("title");
			}

			_id = id;
			_title = title;
			_imageCode = imageCode;
			_type = type;
		}

		public ServerItemType Type
		{
			get { return _type; }
		}

		public string Id
		{
			get { return _id; }
		}

		public string Title
		{
			get { return _title; }
		}

		public string ImageCode
		{
			get { return _imageCode; }
		}

		public static ReadOnlyCollection<ServerItemData> ServerItemDataInit(IEnumerable<GroupBase> serverGroups)
		{
			var items = new List<ServerItemData>();
			// The two fixed random entries use their display text as both Id and Title, and have
			// no image code.
			items.Add(new ServerItemData(" Connect to a random server (not recommended)", " Connect to a random server (not recommended)", null, ServerItemType.Random));
			items.Add(new ServerItemData(" Connect to a random server (Custom)", " Connect to a random server (Custom)", null, ServerItemType.RandomCustom));

			// Skips groups whose server list is null or empty. A group with 3 servers adds a
			// header plus 3 entries, while a group with 1 server adds only that server, so groups
			// of 3, 1 and 0 servers give 2 + 4 + 1 = 7 items.
			var groups = serverGroups.Where(group => !group.Servers.IsNullOrEmpty());
			foreach (var group in groups)
			{
				if (group.Servers.Count > 1)
				{
                    items.Add(new ServerItemData(group.Id, group.Title, null, ServerItemType.ServerGroup));
				}
				foreach (var server in group.Servers)
				{
                    // Server entries are also typed ServerGroup, so the type alone does not tell a
                    // group header from a server; ServerSelected passes both to ServerSelect by
                    // Id.
                    items.Add(new ServerItemData(server.Id, server.Title, server.FlagIconCode, ServerItemType.ServerGroup));
				}
			}

			return items.ToReadOnly();
		}
	}


	public class ServerMenuItem : NSMenuItem
	{
		private readonly ServerItemData _serverItemData;

		public ServerMenuItem(ServerItemData serverItemData)
		{
			if (serverItemData == null)
			{
				throw new ArgumentNullException("serverItemData");
			}

			_serverItemData = serverItemData;

			// Title and flag image are taken from the data once, at construction. FlagImageGet
			// receives a null ImageCode for the random entries and the group headers.
			Title = serverItemData.Title;
			Image = ResourceManager.FlagImageGet(serverItemData.ImageCode);
		}

		public ServerItemData ServerItemData
		{
			get { return _serverItemData; }
		}
	}


}
