namespace AutoHotKeyMelnoDex.Adapters
{
	using System.Collections.Generic;

	/// <summary>
	/// The tabs of the contacts window, keyed by tab key.
	/// </summary>
	public interface IContactsTabList
	{
		Dictionary<string, TabContent> TabNames { get; }
	}
}
