namespace AutoHotKeyMelnoDex
{
	using AutoHotKeyLibrary;
	using System.Collections.Generic;

	/// <summary>
	/// The contacts of the contacts window and the contacts file they come from.
	/// </summary>
	public interface IContactListContent
	{
		SchemaExtensionsAndContacts SchemaExtensionsAndContacts { get; }

		List<ContactModel> ContactsModelList { get; }
	}
}
