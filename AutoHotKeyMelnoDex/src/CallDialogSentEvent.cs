/*
 * Prism publish/subscribe event whose payload is one string; it adds no behaviour.
 */
namespace AutoHotKeyMelnoDex
{
	using Prism.Events;

	public class CallDialogSentEvent : PubSubEvent<string>
	{
		public CallDialogSentEvent()
		{
		}
	}
}
