using _LORLALOR.Design;
using _LORLALORCore.Service;
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;

namespace BMS.ViewModel
{
	/// <summary>
	/// Registers the data service and the view models, and hands out the main view model. App.xaml
	/// holds one instance as the resource "Locator".
	/// </summary>
	public class ViewModelLocator
	{
		static ViewModelLocator()
		{
			ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

			if (ViewModelBase.IsInDesignModeStatic)
			{
				SimpleIoc.Default.Register<IDataService, DesignDataService>();
			}
			else
			{
				SimpleIoc.Default.Register<IDataService, DataService>();
			}

			SimpleIoc.Default.Register<MainViewModel>();
			SimpleIoc.Default.Register<DashboardViewModel>();
			SimpleIoc.Default.Register<SettingsViewModel>();
			SimpleIoc.Default.Register<CalibrationSettingsViewModel>();
		}

		public MainViewModel Main
		{
			get { return ServiceLocator.Current.GetInstance<MainViewModel>(); }
		}

		public static void Cleanup()
		{
			ServiceLocator.Current.GetInstance<MainViewModel>().Cleanup();
		}
	}
}
