namespace AutoHotKeyMelnoDex
{
	using System.Threading.Tasks;

	/// <summary>
	/// What the program asks of the call manager: start polling the server and stop it.
	/// </summary>
	public interface ICallManager
	{
		Task StartCallManagerAsync();

		void StopCallManager();
	}
}
