/*
 * A bottom bar with a bindable button caption whose scan handler runs the platform scanner service
 * and writes the returned text into the Vin of the registration or add-vehicle view model that is
 * the binding context.
 */
using System;
using Xamarin.Forms;
using RalriZa.Interfaces;
using RalriZa.Core.ViewModels;
namespace RalriZa
{
	public partial class BottomBarScanner : ContentView
	{
		RegistrationStep2ViewModel vm;
		AddVehicleStep1ViewModel vm2;

		public static readonly BindableProperty BottomButtonProperty = 
			BindableProperty.Create(
				propertyName: "BottomButton",
				returnType: typeof(string),
				declaringType: typeof(BottomBarScanner),
				defaultValue: null,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged:(bindable,oldValue,newValue) =>
				{
					((BottomBarScanner)bindable).bottomButton.Text = (string)newValue;
				}

			);

		public string BottomButton
		{
			get { return (string)GetValue (BottomButtonProperty); }
			set { SetValue (BottomButtonProperty, value); }
		}

		public BottomBarScanner ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Both casts are redone on every tap, so the current binding context picks the target; if
		/// it is neither type, the scanned result is dropped.
		/// </summary>
		async void onScanClicked(object sender, EventArgs e) {
			vm = BindingContext as RegistrationStep2ViewModel;
			vm2 = BindingContext as AddVehicleStep1ViewModel;
			string result = await DependencyService.Get<IScannerService> ().Scan ();
			if (vm != null) {
				vm.Vin = result;
			} 
			else if (vm2 != null) {
				vm2.Vin = result;
			}
		}
	}
}
