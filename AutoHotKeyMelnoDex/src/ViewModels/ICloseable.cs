namespace AutoHotKeyMelnoDex.ViewModels
{
	/// <summary>
	/// A window that can be closed through its view model.
	/// </summary>
	public interface ICloseable
	{
		void Close();
	}
}
