using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.IO;
using _LORLALORCore.Model;
using BMS.Messages;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System.IO.Ports;

namespace BMS
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
        public static bool UseBluetooth { get; set; }
        public static bool IsMaster { get; set; }

        public static EProductType ProductType { get; set; }

		public App()
		{
			Startup += App_Startup;

            // define default ProductType
            ProductType = EProductType.BMS;

			// prevents from bad COM port power off on Win8
			new HwndSource(new HwndSourceParameters());
		}

		void App_Startup(object sender, StartupEventArgs e)
		{
            // "-bluetooth" must be the first argument. "-master" counts only as the second and
            // last one. "-bluetooth -master" sets both flags, but "-bluetooth -master x" leaves
            // IsMaster false.
            if (e.Args.Length >= 1 && e.Args[0] == "-bluetooth")
			{
			    UseBluetooth = true;
			    IsMaster = (e.Args.Length == 2) && (e.Args[1] == "-master");
            }

            // if the productype is defined in a producttype.txt file, use that
            if (File.Exists("producttype.txt"))
            {
                string text = File.ReadAllText("producttype.txt");
                // The whole file must equal "OffGrid" exactly, so a trailing newline or space
                // keeps BMS. The path is relative to the working directory.
                if (text == "OffGrid")
                {
                    ProductType = EProductType.OffGrid;
                }
            }

            // if the product type is defined as command line argument, use that
            if (e.Args.Length >= 1 && e.Args[0] == "-offgrid")
            {
                ProductType = EProductType.OffGrid;
            }

            // from the ProductType, use the name signatures
            switch (ProductType)
            {
                case EProductType.BMS:
                    BatteryManagement.NameSignatures.Add("123\\BMS");
                    break;
                case EProductType.OffGrid:
                    BatteryManagement.NameSignatures.Add("123\\OFFGRID");
                    break;
            }
		}

		static App()
		{
			// Runs before the instance constructor, so DispatcherHelper is bound to the UI thread
			// before any view calls CheckBeginInvokeOnUI.
			DispatcherHelper.Initialize();
		}
	}
}
