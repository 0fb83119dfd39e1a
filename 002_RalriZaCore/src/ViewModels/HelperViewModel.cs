/*
 * Navigates to the returning-user login view model, either alone or followed by a forced-logout
 * alert from resources shown through the shared UserDialogs instance.
 */
using MvvmCross.Plugins.Messenger;

using Acr.UserDialogs;


namespace RalriZa.Core.ViewModels
{
	public class HelperViewModel : ViewModelBase
	{
		private readonly IUserDialogs _dialogservice;

		#region === Constructors ===
		public HelperViewModel()
		{
            this._dialogservice = UserDialogs.Instance;

		}

		#endregion

		#region === Actions ===
		public override void Start()
		{
			base.Start();
		}

		public void ShowReturningUserLoginAndAlert()
		{
			ShowViewModel<ReturningUserLoginViewModel>();
			// The alert is dispatched to the main thread, where UI dialogs run.
			InvokeOnMainThread(() =>
			{
				this._dialogservice.Alert(Resources.forceLogoutMessage);
			});
		}

		public void ShowReturningUserLogin()
		{
			ShowViewModel<ReturningUserLoginViewModel>();
        }

        #endregion
    }
}
