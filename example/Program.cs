// Example shell: does the host's part for the HID module and no more.
// Usage: ExampleShell <device address, like 00:11:22:33:44:55> <class of device, hex>
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommApiInterop;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Regions;
using Prism.Modules.Hid;
using Unity;
using Win7UI.Infrastructure;

namespace ExampleShell
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The device the user picked, as the real shell records it.
            ApplicationInfo.Instance.Address = new CommApi.BT_ADDR { addr = args[0].Split(':').Select(b => Convert.ToByte(b, 16)).ToArray() };
            ApplicationInfo.Instance.DeviceInfo.DeviceClass = Convert.ToUInt32(args[1], 16);

            Application app = new Application();
            app.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/Prism.Modules.Hid;component/Resources/Strings.xaml")
            });
            // The module is started once the dispatcher runs, so that it captures the UI thread's
            // synchronization context.
            app.Startup += (sender, e) =>
            {
                IUnityContainer container = new UnityContainer();
                IRegionManager regionManager = new RegionManager();
                regionManager.Regions.Add("WorkspaceRegion", new Region());
                container.RegisterInstance<IRegionManager>(regionManager);
                IEventAggregator eventAggregator = new EventAggregator();
                eventAggregator.GetEvent<ViewRequestedEvent>().Subscribe(payload => Logging.Info("View requested: " + payload));
                container.RegisterInstance<IEventAggregator>(eventAggregator);

                container.Resolve<HIDModule>().Initialize();

                Window window = new Window { Title = "HID", Width = 320, Height = 120 };
                window.Content = new ItemsControl { ItemsSource = regionManager.Regions["WorkspaceRegion"].Views };
                window.Show();
            };
            app.Run();
        }
    }
}
