/*
 * Abstract base for the rows of the country-selection outline view. Each row is an NSObject so the
 * outline view can hold it as an item. Subclasses supply the title, children, selection and
 * random-inclusion behaviour that the data source queries. Rows start visible, and filtering
 * changes IsVisible.
 */
using System.Collections.ObjectModel;
using QUALAREN.Services;
using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public abstract class CountrySelectionServerListItem: NSObject
	{
		public CountrySelectionServerListItem()
		{
			this.IsVisible = true;
		}
		
		/// <summary>
		/// Null by default, which the data source's filter treats as a match for any filter words,
		/// so such rows stay visible.
		/// </summary>
		public virtual ReadOnlyCollection<string> FilterWords
		{
			get { return null; }
		}
		
		public virtual bool IsVisible { get; set; }
		
		
		#region delegates
		
		public abstract bool IsSelectable { get; }
		
		public abstract bool IsIncludableToRandom { get; }
		
		public abstract bool IsFilterable { get; }
		
		public abstract bool IsIncludedToRandom { get; set; }
		
		public abstract string Id { get; }
		
		public abstract string Title { get; }
		
		public abstract string CountryCode { get; }
		
		public abstract bool HasChildren { get; }
		
		public abstract ReadOnlyCollection<CountrySelectionServerListItem> Children { get; }
		
		#endregion // delegates
		
		#region delegate methods
		
		public abstract bool IsSelectedGet(IServerService serverService);
		
		public abstract void Select(IServerService serverService);
		
		public abstract void IncludeToRandom();
		
		#endregion // delegates Methods			
	}		
}
