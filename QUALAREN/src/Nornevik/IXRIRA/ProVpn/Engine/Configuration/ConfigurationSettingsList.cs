/*
 * Defines the typed configuration model read through System.Configuration. A DataAccessSection
 * holds one required DataAccessDomains element, which holds three required collections of
 * DataAccessDomain entries, each with a domain string and an AppState. The generic collection lets
 * the runtime create entries while recording them, and lets callers enumerate them as
 * DataAccessDomain directly. A not-empty validator and its attribute can reject a collection with
 * no entries.
 */
using System.Configuration;
using System.Collections.Generic;
using System;

namespace Nornevik.IXRIRA.ProVpn.Engine.Configuration
{
	public class DataAccessSection: ConfigurationSection
	{
		public DataAccessSection()
		{
		}

		[ConfigurationProperty("dataAccessDomains", IsRequired = true)]
		public DataAccessDomains DataAccessDomains
		{
		    // The indexer reads the base ConfigurationElement property bag, so the key string must
		    // match the ConfigurationProperty name above.
		    get { return (DataAccessDomains)this["dataAccessDomains"]; }
			set { this["dataAccessDomains"] = value; }
		}
	}

	/// <summary>
	/// Typed collection that keeps its own list of every element the base class creates, and
	/// enumerates the base collection's items as T.
	/// </summary>
	public class ConfigurationElementCollection<T>: ConfigurationElementCollection, IEnumerable<T>
		where T: ConfigurationElement, new()
	{
		private List<T> _elements = new List<T>();
		
		public ConfigurationElementCollection(){
		}
		
		#region implemented abstract members of ConfigurationElementCollection
       protected override ConfigurationElement CreateNewElement()
		{
			// The base class calls this for each new element it builds, such as each add item
			// while loading; recording it here is what lets GetElementKey find it later.
			var element = new T();
			_elements.Add(element);
			return element;
		}

		protected override object GetElementKey(ConfigurationElement element) {
			// The key is the recorded element object itself, matched by Equals, rather than a
			// field such as Domain.
			return _elements.Find(e => e.Equals(element));
		}
		#endregion
		
		#region implemented abstract members of IEnumerable
		public new IEnumerator<T> GetEnumerator() {
			// Hides the non-generic enumerator; it walks the base collection's items, not the
			// recorded list.
			for (int i = 0; i < Count; i++)
				yield return (T)BaseGet(i);
		}
		#endregion
	}

	public class DataAccessDomains: ConfigurationElement
	{
		public DataAccessDomains()
		{
		}

		/// <summary>
		/// In the config file each collection takes add, clear and remove child tags, and all three
		/// collections are required.
		/// </summary>
		[ConfigurationProperty("db", IsRequired = true)]
		[ConfigurationCollection(typeof(DataAccessDomain), AddItemName = "add", ClearItemsName = "clear", RemoveItemName = "remove")]
		public ConfigurationElementCollection<DataAccessDomain> DB
		{
			get { return (ConfigurationElementCollection<DataAccessDomain>)this["db"]; }
		}

		[ConfigurationProperty("ip", IsRequired = true)]
		[ConfigurationCollection(typeof(DataAccessDomain), AddItemName = "add", ClearItemsName = "clear", RemoveItemName = "remove")]
		public ConfigurationElementCollection<DataAccessDomain> IP
		{
			get { return (ConfigurationElementCollection<DataAccessDomain>)this["ip"]; }
		}

		[ConfigurationProperty("sc", IsRequired = true)]
		[ConfigurationCollection(typeof(DataAccessDomain), AddItemName = "add", ClearItemsName = "clear", RemoveItemName = "remove")]
		public ConfigurationElementCollection<DataAccessDomain> SC
		{
			get { return (ConfigurationElementCollection<DataAccessDomain>)this["sc"]; }
		}
	}

	public class CollectionNotEmptyValidator : ConfigurationValidatorBase {

		public CollectionNotEmptyValidator(){
		}

		public override bool CanValidate(Type type)
		{
			// Only the exact closed type ConfigurationElementCollection<DataAccessDomain> is
			// accepted; any other type reports that it cannot be validated.
			return type == typeof (ConfigurationElementCollection<DataAccessDomain>);
		}

		public override void Validate(object value)
		{
			var collection = (ConfigurationElementCollection)value;

			// An empty collection, for example one holding only a clear tag, fails with a
			// configuration error.
			if (collection.Count == 0) {
				throw new ConfigurationErrorsException("Collection should contain at least one element.");
			}
		}
	}

	public class CollectionNotEmptyValidatorAttribute : ConfigurationValidatorAttribute {
		public CollectionNotEmptyValidatorAttribute() : base() {}

		public override ConfigurationValidatorBase ValidatorInstance {
			// A new validator is built on each read; it holds no state.
			get { return new CollectionNotEmptyValidator(); }
		}
	}

	public class DataAccessDomain: ConfigurationElement {

		public DataAccessDomain(){
		}

		[ConfigurationProperty("domain", IsRequired = true)]
		public string Domain {
			get { return (string)this["domain"]; }
			set { this["domain"] = value; }
		}

		[ConfigurationProperty("appState", IsRequired = true)]
		public AppState AppState {
			get { return (AppState)this["appState"]; }
			set { this["appState"] = value; }
		}
	}
}
