/*
 * Feeds an NSTableView from a list of application items, showing a checkbox, a name and an enabled
 * or disabled label per row. Items made by ApplicationListItemCreate report their IsSelected
 * changes through this source's SelectionChanged event. SelectionChange changes every item at once
 * but raises that event a single time, using a shared flag to mute the per-item reports.
 */
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;
using System.Collections.Generic;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	public class ApplicationListSource : NSTableViewSource
	{
		#region Fields
		/// <summary>
		/// True only while SelectionChange loops, so the per-item handler stays silent until the
		/// single final event.
		/// </summary>
		private bool _isSelectionChangedSuppressed;
		
		private readonly List<ApplicationListItem> _applications;
		#endregion
		
		#region Constructors
		public ApplicationListSource ()
		{
			_applications = new List<ApplicationListItem> ();
		}
		#endregion
		
		#region Properties
		public List<ApplicationListItem> Applications {
			get { return _applications; } 
		}
		#endregion
		
		#region Events

		public event EventHandler SelectionChanged;
		private void OnSelectionChanged (EventArgs args)
		{	
			if (SelectionChanged != null) {
				SelectionChanged (this, args);
			}
		}
		#endregion
		
		#region Methods

		public override int GetRowCount (NSTableView tableView)
		{
			return Applications != null ? Applications.Count : 0;
		}
		

		public override NSObject GetObjectValue (NSTableView tableView, NSTableColumn tableColumn, int row)
		{
			NSObject obj = null;
			
			ApplicationListItem item = Applications [row];
			if (tableColumn.Identifier == "IsSelected") {
				// A checkbox cell reads its state as a number, 1 checked and 0 unchecked; an
				// unknown column identifier yields null.
				obj = item.IsSelected ? new NSNumber (1) : new NSNumber (0);
			} else if (tableColumn.Identifier == "Name") {
				obj = new NSString (item.Application.Name);
			} else if (tableColumn.Identifier == "Enabled") {
				obj = item.Application.IsEnabled ? new NSString ("enabled") : new NSString ("disabled");
			}
			
			return obj;
		}
		

		public override void SetObjectValue (NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, int row)
		{
			if (tableColumn.Identifier == "IsSelected") {
				// Only the checkbox column is editable; any other column's edit is ignored.
				var value = (NSNumber)theObject;
				ApplicationListItem item = Applications [row];
				item.IsSelected = value.BoolValue;
			}
		}
		

		public override void WillDisplayCell (NSTableView tableView, NSObject cell, NSTableColumn tableColumn, int row)
		{
			if (tableColumn.Identifier == "Name") {
				ApplicationListItem item = Applications [row];
				
				// The Name column is drawn by a button cell, so its title is set here for each
				// row.
				var buttonCell = (NSButtonCell)cell;
				buttonCell.Title = item.Application.Name;
			}
		}
		

		public void SelectionChange (bool isSelected)
		{
			if (Applications != null) {
				_isSelectionChangedSuppressed = true;
				foreach (ApplicationListItem item in Applications) {
					item.IsSelected = isSelected;
				}
				_isSelectionChangedSuppressed = false;
				
				// Raised once after the loop, so 20 items give one event rather than twenty.
				OnSelectionChanged (EventArgs.Empty);
			}
		}
		

		public ApplicationListItem ApplicationListItemCreate (QUALAREN.DataTypes.Application application)
		{
			if (application == null) {
				throw new ArgumentNullException ("application");
			}
			
			var result = new ApplicationListItem (application);
			// The new item is not added to Applications here; the caller must add it for it to
			// show.
			result.IsSelectedChanged += new EventHandler (ApplicationListItem_IsSelectedChanged);
			return result;
		}
		
		private void ApplicationListItem_IsSelectedChanged (object sender, EventArgs e)
		{
			try {
				if (!_isSelectionChangedSuppressed) {
					OnSelectionChanged (EventArgs.Empty);
				}
			} catch (Exception ex) {
				// A failing SelectionChanged subscriber goes to the exception manager instead of
				// leaving this handler.
				QUALAREN.ServiceLocator.ExceptionManager.Handle (ex);
			}
		}
		#endregion
		
	}
}
