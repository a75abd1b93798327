namespace AutoHotKeyMelnoDex.ViewModels
{
	/// <summary>
	/// Registered in the container as a single instance; it holds no state of its own yet.
	/// </summary>
	public class UserStatusWindowViewModel
	{
	}
}
