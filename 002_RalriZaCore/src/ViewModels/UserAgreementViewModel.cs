/*
 * Supplies the user agreement screen with localized text, the agreement address read from
 * Resources, and a back command that closes the view model. Start adds nothing beyond the base
 * implementation, and the view model keeps no state.
 */
using MvvmCross.Core.ViewModels;
using RalriZa.Core.Services;

namespace RalriZa.Core.ViewModels
{
    public class UserAgreementViewModel : ViewModelBase
    {

        MvxCommand _goBack;

        public UserAgreementViewModel()
        {
        }

        public override void Start()
        {
            base.Start();
        }

        #region language
        public string back
        {
            get { return Resources.back; }
        }

        public string userAgreement
        {
            get { return Resources.userAgreementCaps; }
        }

        public string userAgreementURL
        {
            get { return Resources.userAgreementURL; }
        }
        #endregion

        #region commands

        public IMvxCommand GoBack
        {
            get
            {
                // Created on first read and reused, so every binding gets the same command.
                _goBack = _goBack ?? new MvxCommand(() =>
                                                    {
                                                        Close(this);
                                                    });
                return _goBack;
            }
        }
        #endregion
    }
}
