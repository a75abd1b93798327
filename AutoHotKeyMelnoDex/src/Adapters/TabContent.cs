namespace AutoHotKeyMelnoDex.Adapters
{
	/// <summary>
	/// A tab of the contacts window: its shown name and its template size.
	/// </summary>
	public class TabContent
	{
		public TabContent(string name, string templateSize)
		{
			Name = name;
			TemplateSize = templateSize;
		}

		public string Name { get; private set; }

		public string TemplateSize { get; private set; }
	}
}
