using System;
using System.IO;
using Acr.DeviceInfo;
using Cheesebaron.MvxPlugins.Settings;
using Cheesebaron.MvxPlugins.Settings.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Forms.Presenters;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.PictureChooser;
using Plugin.Media;
using Plugin.Media.Abstractions;
using RalriZa.Core.Services;
using RalriZa.Services;
using Xamarin.Forms;

namespace RalriZa
{
	/// <summary>
	/// The Forms application: it runs the MvvmCross setup, and on start shows the start the core registers.
	/// </summary>
	public class App : Application
	{
		public App()
		{
			Setup();
		}

		/// <summary>
		/// Where the app keeps its files and settings; the platform sets it before the start.
		/// </summary>
		public static string DataFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalriZa");

		/// <summary>
		/// Registers the plugins, then creates and initializes the core application.
		/// </summary>
		public void Setup()
		{
			Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
			Mvx.RegisterSingleton<IMvxFileStore>(new MvxFileStore(DataFolder));
			Mvx.RegisterSingleton<ISettings>(new JsonFileSettings(Path.Combine(DataFolder, "settings.json")));
			Mvx.RegisterSingleton<IApp>(DeviceInfo.App);
			Mvx.RegisterSingleton<Lazy<IMedia>>(new Lazy<IMedia>(() => new MediaImplementation()));
			Mvx.RegisterSingleton<IMvxPictureChooserTask>(new MvxPictureChooserTask());
			Mvx.RegisterSingleton<IBitmapResizingHelper>(new BitmapResizingHelper());
			Mvx.RegisterSingleton<IMvxViewPresenter>(new MvxFormsPagePresenter(this, typeof(App).Assembly));

			new Core.App().Initialize();
		}

		protected override void OnStart()
		{
			base.OnStart();
			Mvx.Resolve<IMvxAppStart>().Start();
		}
	}
}
