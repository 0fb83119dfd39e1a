// Stand-in for the MvvmCross Forms presenter: maps XxxViewModel to the page XxxPage (namespace RalriZa or
// RalriZa.Pages), builds the view model through the IoC, starts it, binds the page and pushes it on the
// application's NavigationPage; closing a view model removes its page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using Xamarin.Forms;

namespace MvvmCross.Forms.Presenters
{
    public class MvxFormsPagePresenter : IMvxViewPresenter
    {
        private static readonly string[] _pageNamespaces = { "RalriZa", "RalriZa.Pages" };

        private readonly Application _application;
        private readonly Assembly[] _pageAssemblies;
        private readonly Dictionary<Type, Type> _pageTypes = new Dictionary<Type, Type>();

        public MvxFormsPagePresenter(Application application, params Assembly[] pageAssemblies)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            _pageAssemblies = pageAssemblies ?? new Assembly[0];
        }

        /// <summary>Raised on the main thread after a page was shown or closed.</summary>
        public event EventHandler CurrentPageChanged;

        /// <summary>The page on top of the navigation stack (or the main page when it is no NavigationPage).</summary>
        public Page CurrentPage
            => _application.MainPage is NavigationPage navigation ? navigation.CurrentPage : _application.MainPage;

        public void Show(Type viewModelType)
        {
            // The page type is looked up first, so a missing page fails in the caller.
            var pageType = PageTypeFor(viewModelType);
            MvxMainThread.Run(() =>
            {
                var viewModel = (IMvxViewModel)Mvx.IocConstruct(viewModelType);
                viewModel.Start();
                var page = (Page)Activator.CreateInstance(pageType);
                page.BindingContext = viewModel;
                if (_application.MainPage is NavigationPage navigation)
                {
                    Navigate(navigation.PushAsync(page));
                }
                else
                {
                    _application.MainPage = new NavigationPage(page);
                    CurrentPageChanged?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        public void Close(IMvxViewModel viewModel)
        {
            MvxMainThread.Run(() =>
            {
                if (!(_application.MainPage is NavigationPage navigation))
                {
                    return;
                }
                var stack = navigation.Navigation.NavigationStack;
                var page = stack.LastOrDefault(p => ReferenceEquals(p.BindingContext, viewModel));
                if (page == null || stack.Count < 2)
                {
                    // Not shown, or the root page, which a NavigationPage cannot remove.
                    return;
                }
                if (ReferenceEquals(page, navigation.CurrentPage))
                {
                    Navigate(navigation.PopAsync());
                }
                else
                {
                    navigation.Navigation.RemovePage(page);
                    CurrentPageChanged?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        // The stack changes before the first await; the event follows when the navigation is done.
        private async void Navigate(System.Threading.Tasks.Task navigation)
        {
            await navigation;
            CurrentPageChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The page type for a view model type: XxxViewModel -> XxxPage.</summary>
        public Type PageTypeFor(Type viewModelType)
        {
            lock (_pageTypes)
            {
                if (_pageTypes.TryGetValue(viewModelType, out var known))
                {
                    return known;
                }
                var name = viewModelType.Name;
                if (name.EndsWith("ViewModel", StringComparison.Ordinal))
                {
                    name = name.Substring(0, name.Length - "ViewModel".Length);
                }
                var pageName = name + "Page";
                var pageType = _pageNamespaces
                    .SelectMany(ns => _pageAssemblies.Select(a => a.GetType(ns + "." + pageName, false)))
                    .FirstOrDefault(t => t != null && typeof(Page).IsAssignableFrom(t) && !t.IsAbstract);
                if (pageType == null)
                {
                    throw new InvalidOperationException(
                        $"No page for {viewModelType.FullName}: expected RalriZa.{pageName} or RalriZa.Pages.{pageName} in "
                        + string.Join(", ", _pageAssemblies.Select(a => a.GetName().Name)) + ".");
                }
                _pageTypes[viewModelType] = pageType;
                return pageType;
            }
        }
    }
}
