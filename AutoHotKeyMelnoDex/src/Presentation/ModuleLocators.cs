/*
 * Prism module that, once initialized, registers RecentCallsWindowView to appear in the region
 * named "Shell"; it adds no container registrations.
 */
namespace Presentation
{
	using AutoHotKeyMelnoDex.Views;
	using Prism.Ioc;
	using Prism.Modularity;
	using Prism.Regions;

	public class ModuleLocators : IModule
	{
		private IRegionManager _regionManager;

		public ModuleLocators(IRegionManager regionManager)
		{
			_regionManager = regionManager;
		}

		public void OnInitialized(IContainerProvider containerProvider)
		{
			_regionManager.RegisterViewWithRegion("Shell", typeof(RecentCallsWindowView));
		}

		public void RegisterTypes(IContainerRegistry containerRegistry)
		{
		}
	}
}
