/*
 * Turns the tab JSON into two lookups. TabListByExtensions maps each extension to the set of tabs
 * that list it. TabNames maps each tab key to its display name and template size, with an "All"
 * entry first. Both constructors deserialize and then build the two maps in the same order; they
 * differ only in where the JSON comes from.
 */
namespace AutoHotKeyMelnoDex
{
	using AutoHotKeyLibrary;
	using AutoHotKeyMelnoDex.Adapters;
	using NLog;
	using System.Collections.Generic;

	public class ContactListTabsAdapter : IContactsTabList
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		private readonly SchemaContactListTabs _contactListTabs;

		/// <summary>
		/// For example, tab A listing extensions 101 and 102 and tab B listing 101 give 101 → {A,
		/// B} and 102 → {A}.
		/// </summary>
		public Dictionary<string, HashSet<string>> TabListByExtensions { get; private set; } = new Dictionary<string, HashSet<string>>();

		public Dictionary<string, TabContent> TabNames { get; private set; } = new Dictionary<string, TabContent>();

		public ContactListTabsAdapter()
		{
			string jsonFile = FileManager.ContactsTabsJSONContent;

			DeserializeJSONContactListTabs deserializeContactListTabs = new DeserializeJSONContactListTabs(jsonFile);
			_contactListTabs = deserializeContactListTabs.ContactListTabs;

			SetTabListByExtensions();
			SetTabNames();
		}

		public ContactListTabsAdapter(string jsonFile)
		{
			DeserializeJSONContactListTabs deserializeContactListTabs = new DeserializeJSONContactListTabs(jsonFile);
			_contactListTabs = deserializeContactListTabs.ContactListTabs;

			SetTabListByExtensions();
			SetTabNames();
		}

		/// <summary>
		/// Adds to the existing map; running it again changes nothing, because the HashSet ignores
		/// a repeated tab name.
		/// </summary>
		public void SetTabListByExtensions()
		{
			logger.Debug("SetTabListByExtensions is called");

			foreach (var contactTabs in _contactListTabs.ContactTabs)
			{
				foreach (var extensions in contactTabs.Value.Extensions)
				{
					string tabName = contactTabs.Key;
					string extensionKeyValue = extensions.ExtensionName;
					if (!TabListByExtensions.ContainsKey(extensionKeyValue))
					{
						HashSet<string> hashset = new HashSet<string> { tabName };

						TabListByExtensions.Add(extensionKeyValue, hashset);
					}
					else
					{
						TabListByExtensions[extensionKeyValue].Add(tabName);
					}
				}
			}
		}

		/// <summary>
		/// Not repeatable: a second call throws, because Dictionary.Add rejects the existing "All"
		/// key.
		/// </summary>
		public void SetTabNames()
		{
			logger.Debug("SetTabNames is called");

			TabContent tabContent = new TabContent("All", "1");
			TabNames.Add(Utilities.AllAvailableContactsTabName, tabContent);

			foreach (KeyValuePair<string, SchemaTabs> contactTabs in _contactListTabs.ContactTabs)
			{
				var tabName = contactTabs.Key;

				tabContent = new TabContent(contactTabs.Value.Name, contactTabs.Value.TemplateSize);
				// Only a JSON tab whose key equals the "All" key is skipped; the entry added first
				// keeps its place.
				if (!TabNames.ContainsKey(tabName))
				{
					TabNames.Add(tabName, tabContent);
				}
			}
		}
	}
}
