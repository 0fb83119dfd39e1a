using Xamarin.Forms;
using RalriZa.Core.ViewModels;

namespace RalriZa
{
	/// <summary>
	/// Hosts the web sign-in with a social account; the platform's renderer reports its outcome here.
	/// </summary>
	public partial class AzureADB2CAuthenticatorPage : ContentPage
	{
		public AzureADB2CAuthenticatorPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The web sign-in returned the id token and the refresh token: they are saved, then the view
		/// model routes the user on.
		/// </summary>
		public void SignedIn(string token, string refreshToken)
		{
			AzureADB2CAuthenticator.Instance.SaveToken(token);
			AzureADB2CAuthenticator.Instance.SaveRefreshToken(refreshToken);
			((AzureADB2CAuthenticatorViewModel)BindingContext).GoHomeCommand.Execute(token);
		}

		/// <summary>
		/// The web sign-in failed or was cancelled: the view model goes back to the screen that started it.
		/// </summary>
		public void SignInFailed()
		{
			((AzureADB2CAuthenticatorViewModel)BindingContext).GoBackCommand.Execute(null);
		}
	}
}
