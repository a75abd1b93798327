/*
 * Builds the Autofac container, registering CallManager, ContactsStatusTracker,
 * ServiceHostAutoHotKey and UserStatusWindowViewModel as singletons, so each resolves to one
 * shared instance.
 */
namespace AutoHotKeyMelnoDex
{
	using Autofac;
	using AutoHotKeyMelnoDex.ViewModels;

	public static class IoCBuilder
	{
		public static IContainer Container()
		{
			var builder = new ContainerBuilder();

			builder.RegisterType<CallManager>().SingleInstance();
			builder.RegisterType<ContactsStatusTracker>().SingleInstance();
			builder.RegisterType<ServiceHostAutoHotKey>().SingleInstance();
			builder.RegisterType<UserStatusWindowViewModel>().SingleInstance();

			return builder.Build();
		}
	}
}
