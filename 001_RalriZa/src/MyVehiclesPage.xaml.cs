/*
 * Shows the vehicle screen for a MyVehiclesViewModel taken from BindingContext, hides the
 * navigation bar and pads the top only on iOS. OnAppearing attaches the header's Changed event,
 * connectivity changes and, on Android, a camera-request subscription, and OnDisappearing detaches
 * each of them, so the two must stay paired. Tapping the header builds an action sheet from the
 * view model's vehicle list and state, and writes the chosen button text back to vm.MenuAction.
 * The back button publishes a message through the shared messenger before the default handling
 * runs.
 */
using MvvmCross.Platform;
using System;
using Xamarin.Forms;
using RalriZa.Core;
using RalriZa.Core.Messages;
using MvvmCross.Plugins.Messenger;
using RalriZa.Core.ViewModels;
using System.Linq;
using Plugin.Connectivity;
using RalriZa.Core.Entities;
using Xamarin.Forms.Xaml;
using RalriZa.Layouts;

namespace RalriZa
{
    public partial class MyVehiclesPage : ContentPage
    {
        /// <summary>
        /// Cached view model, read again from BindingContext in OnAppearing, ConnectivityChanged
        /// and GearTapped; it is null until then, or when the binding context is another type.
        /// </summary>
        private MyVehiclesViewModel vm;

        /// <summary>
        /// Resolved once in the constructor and used to subscribe, unsubscribe and publish.
        /// </summary>
        private IMvxMessenger _messenger;
        /// <summary>
        /// Token for the camera subscription; it is null whenever no subscription is active.
        /// </summary>
        private MvxSubscriptionToken _needcamera;

        public MyVehiclesPage()
        {
            InitializeComponent();

            // Only iOS gets 20 units of top padding; the other platforms get none.
            Padding = Device.OnPlatform(
                iOS: new Thickness(0, 20, 0, 0)
                , Android: new Thickness(0)
                , WinPhone: new Thickness(0));

            _messenger = Mvx.Resolve<IMvxMessenger>();

        }

        // Attached in OnAppearing and detached in OnDisappearing, so a page that is left no longer
        // handles connectivity changes and is not held by the global event. It re-reads vm on each
        // change.
        void ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs args)
        {
            vm = BindingContext as MyVehiclesViewModel;
            vm.ConnectivityChanged();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (vm == null)
            {
                return;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        void Handle_SizeChanged(object sender, EventArgs e)
        {
            if (vm == null)
            {
                return;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            NavigationPage.SetHasNavigationBar(this, false);

            // Without the matching removal in OnDisappearing, each appearance would add another
            // handler and one tap would open several sheets.
            HeaderView.Changed += GearTapped;
            CrossConnectivity.Current.ConnectivityChanged += ConnectivityChanged;

            // If the binding context is not yet a MyVehiclesViewModel, vm is null and the
            // view-model steps are skipped.
            vm = BindingContext as MyVehiclesViewModel;
            if (vm != null)
            {
                vm.PageLoaded = true;
                // A change while another page was on top was not heard, so the state is read again.
                vm.ConnectivityChanged();
            }

            // The positional arguments are iOS then Android, so only Android subscribes; iOS
            // passes null and runs nothing.
            Device.OnPlatform(
                null
                , () => {
                    // Keeping the token in a field keeps the MvvmCross subscription alive and lets
                    // OnDisappearing remove it.
                    _needcamera = _messenger.Subscribe<NeedCameraMessage>((message) =>
                    {
                        var c = this.Parent as ContentPage;
                        // Messages whose Sender is not a Vehicle are ignored.
                        var v = message.Sender as Vehicle;
                        if (v != null)
                        {
                            v.TakePictureCommand.Execute();
                        }
                    });

                }
            );
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            HeaderView.Changed -= GearTapped;
            CrossConnectivity.Current.ConnectivityChanged -= ConnectivityChanged;

            // The check lets the page disappear safely when nothing was subscribed, as on iOS.
            if (_needcamera != null) {
                _messenger.Unsubscribe<NeedCameraMessage>(_needcamera);
                _needcamera = null;
            }
        }

        /// <summary>
        /// Returns without showing a sheet when there is no view model or the list is null or
        /// empty; the cancel text is always offered, and whatever button text the sheet returns is
        /// stored in vm.MenuAction.
        /// </summary>
        async void GearTapped(object sender, EventArgs e)
        {

            vm = BindingContext as MyVehiclesViewModel;
            if (vm != null)
            {
                var list = vm.FullVehicleList;
                if (list == null) {
                    return;
                }

                if (list.Count() < 1) {
                    return;
                }

                // Any vehicle flagged ActiveVehicle or FormerlyOwned counts, not only the one
                // currently shown.
                var hasActive = list.Any(v => v.ActiveVehicle);
                var hasFormer = list.Any(v => v.FormerlyOwned);

                // The add option depends on the whole list's size: 3 vehicles with MaxVehicles 3
                // gives false, so no add button appears.
                var canAddVehicle = list.Count() < vm.MaxVehicles;

                // With no active vehicle, at most the add option is offered.
                if (!hasActive)
                {
                    if (canAddVehicle){
                        var a0 = await DisplayActionSheet(null, vm.cancel, null, vm.addAVehicle);
                        vm.MenuAction = a0;
                    }else{
                        var a0 = await DisplayActionSheet(null, vm.cancel, null, null);
                        vm.MenuAction = a0;
                    }
                }
                else
                {
                    // For a formerly owned current vehicle, no remove option is offered, only a
                    // toggle: hide when DisplayingFormerlyOwned is true, display otherwise.
                    if (vm.Vehicle.FormerlyOwned) {
                        if (vm.DisplayingFormerlyOwned){
                            if (canAddVehicle){
                                var a32 = await DisplayActionSheet(null, vm.cancel, null, vm.addAVehicle, vm.hideFormerlyOwned);
                                vm.MenuAction = a32;
                            }else{
                                var a32 = await DisplayActionSheet(null, vm.cancel, null, vm.hideFormerlyOwned);
                                vm.MenuAction = a32;
                            }
                        }else{
                            if (canAddVehicle){
                                var a32 = await DisplayActionSheet(null, vm.cancel, null, vm.addAVehicle, vm.displayFormerlyOwned);
                                vm.MenuAction = a32;
                            }else{
                                var a32 = await DisplayActionSheet(null, vm.cancel, null, vm.displayFormerlyOwned);
                                vm.MenuAction = a32;
                            }
                        }
                    } else {
                        // Without any formerly owned vehicle in the list, the display/hide toggle
                        // is omitted and only add and remove can appear.
                        if (!hasFormer) {
                            if (canAddVehicle){
                                var a3 = await DisplayActionSheet(null, vm.cancel, null, vm.addAVehicle, vm.removeThisVehicle);
                                vm.MenuAction = a3;
                            }else{
                                var a3 = await DisplayActionSheet(null, vm.cancel, null, vm.removeThisVehicle);
                                vm.MenuAction = a3;
                            }   
                        } else {
                            if (vm.DisplayingFormerlyOwned){
                                if (canAddVehicle){
                                    var a31 = await DisplayActionSheet(null, vm.cancel, null, vm.addAVehicle, vm.removeThisVehicle, vm.hideFormerlyOwned);
                                    vm.MenuAction = a31;
                                }else{
                                    var a31 = await DisplayActionSheet(null, vm.cancel, null, vm.removeThisVehicle, vm.hideFormerlyOwned);
                                    vm.MenuAction = a31;
                                }
                            }else{
                                if (canAddVehicle){
                                    var a31 = await DisplayActionSheet(null, vm.cancel, null, vm.addAVehicle, vm.removeThisVehicle, vm.displayFormerlyOwned);
                                    vm.MenuAction = a31;
                                }else{
                                    var a31 = await DisplayActionSheet(null, vm.cancel, null, vm.removeThisVehicle, vm.displayFormerlyOwned);
                                    vm.MenuAction = a31;
                                }
                            }
                        }
                    }
                }

            }

        }

        protected override bool OnBackButtonPressed()
        {
			// Publishes CanNavMyVehiclePageMessage with this page and true, then lets the base
			// handle the back press.
			_messenger.Publish(new CanNavMyVehiclePageMessage(this, true));
            return base.OnBackButtonPressed();
        }
    }
}
