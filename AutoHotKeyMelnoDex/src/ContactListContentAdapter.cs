/*
 * Builds the contact list model from two JSON sources: the extensions-and-contacts content and the
 * tab content. Each contact gets its last listed phone number and the extension whose Name equals
 * the contact key. It also gets the tab names that ContactListTabsAdapter maps to that extension.
 * Registry name display options are read once per build and passed into every ContactModel.
 */
namespace AutoHotKeyMelnoDex
{
	using AutoHotKeyLibrary;
	using System.Collections.Generic;
	using System.Linq;

	public class ContactListContentAdapter : IContactListContent
	{
		/// <summary>
		/// Both properties start non-null and are replaced during construction.
		/// </summary>
		public SchemaExtensionsAndContacts SchemaExtensionsAndContacts { get; private set; } = new SchemaExtensionsAndContacts();

		public List<ContactModel> ContactsModelList { get; private set; } = new List<ContactModel>();

		public ContactListContentAdapter()
		{
			string extensionsAndContactsFileContent = FileManager.ContactsJSONContent;
			string contactsTabsFileContent = FileManager.ContactsTabsJSONContent;
			ContactListContentAdapterInit(extensionsAndContactsFileContent, contactsTabsFileContent);
		}

		public ContactListContentAdapter(string extensionsAndContactsFileContent, string contactsTabsFileContent)
		{
			ContactListContentAdapterInit(extensionsAndContactsFileContent, contactsTabsFileContent);
		}

		private void ContactListContentAdapterInit(string extensionsAndContactsFileContent, string contactsTabsFileContent)
		{
			DeserializeJSONObject<SchemaExtensionsAndContacts> deserializeContact = new DeserializeJSONObject<SchemaExtensionsAndContacts>(extensionsAndContactsFileContent);

			SchemaExtensionsAndContacts = deserializeContact.JSONSchema;

			ContactsModelList = GetContactList(contactsTabsFileContent);
		}

		private List<ContactModel> GetContactList(string contactsTabsFileContent)
		{
			List<ContactModel> contactList = new List<ContactModel>();

			var tabListAdapter = new ContactListTabsAdapter(contactsTabsFileContent);

			var isContactFirstNameOnly = RegistrySettings.IsContactNameFirst();
			var isContactNameOnly = RegistrySettings.IsContactNameOnly();

			foreach (var contacts in SchemaExtensionsAndContacts.Contacts)
			{
				var contactNameValue = contacts.Key;
				var phoneNumber = string.Empty;
				var contactsPhoneNumbers = contacts.Value.Numbers;
				var contactName = contacts.Key;

				// Only the last number enumerated is kept; a contact with no numbers, or with null
				// numbers, gets an empty string.
				foreach (var numbers in contactsPhoneNumbers ?? new Dictionary<string, string>())
				{
					phoneNumber = numbers.Key;
				}

				// find extension
				var extentionValue = SchemaExtensionsAndContacts.Extensions.FirstOrDefault(e => e.Value.Name == contactName).Key;

				// If the extension is missing from the tab map, TryGetValue sets this to null.
				// Only a contact with no extension keeps the empty set.
				HashSet<string> autoTabNames = new HashSet<string>();
				if (extentionValue != null)
				{
					tabListAdapter.TabListByExtensions.TryGetValue(extentionValue, out autoTabNames);
				}
				// The two registry flags are passed to the ContactModel constructor; the shown
				// code does not show how the model uses them.
				ContactModel contactModel = new ContactModel(isContactFirstNameOnly, isContactNameOnly)
				{
					Name = contactNameValue,
					PhoneNumber = phoneNumber,
					Extension = extentionValue,
					AutoTabNames = autoTabNames,
				};

				contactList.Add(contactModel);
			}

			return contactList;
		}
	}
}
