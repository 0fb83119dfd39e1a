// Stand-in for MvvmCross 4's view-model layer (MvvmCross.Core.ViewModels): property-change plumbing with
// an interception hook, navigation handed to the registered IMvxViewPresenter, commands, the application
// class with its app start, and main-thread dispatch through Xamarin.Forms' Device.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using Xamarin.Forms;

namespace MvvmCross.Core.ViewModels
{
    public enum MvxInpcInterceptionResult
    {
        NotIntercepted,
        RaisePropertyChanged,
        DisableRaisePropertyChanged,
    }

    /// <summary>Runs work on the Forms main thread: inline when already there (or when no platform is set).</summary>
    internal static class MvxMainThread
    {
        public static bool IsInvokeRequired
        {
            get
            {
                try
                {
                    return Device.IsInvokeRequired;
                }
                catch (InvalidOperationException)
                {
                    // Device.PlatformServices not set: there is no UI thread to go to.
                    return false;
                }
            }
        }

        public static void Run(Action action)
        {
            if (IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(action);
            }
            else
            {
                action();
            }
        }
    }

    /// <summary>
    /// Base of view models, entities and the app start. Adds no public instance property (entities are
    /// serialised with Json.NET).
    /// </summary>
    public abstract class MvxNavigatingObject : INotifyPropertyChanged
    {
        /// <summary>
        /// As in MvvmCross, PropertyChanged is raised on the main thread (inline when already there).
        /// Set false to raise on the caller's thread.
        /// </summary>
        public static bool RaiseOnMainThread { get; set; } = true;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(PropertyName(property));
        }

        protected void RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
        }

        protected void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        protected void RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            if (InterceptRaisePropertyChanged(changedArgs) == MvxInpcInterceptionResult.DisableRaisePropertyChanged)
            {
                return;
            }
            if (PropertyChanged == null)
            {
                return;
            }
            if (RaiseOnMainThread)
            {
                InvokeOnMainThread(() => PropertyChanged?.Invoke(this, changedArgs));
            }
            else
            {
                PropertyChanged?.Invoke(this, changedArgs);
            }
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            return MvxInpcInterceptionResult.NotIntercepted;
        }

        protected void InvokeOnMainThread(Action action)
        {
            MvxMainThread.Run(action);
        }

        /// <summary>Asks the registered presenter to show TViewModel; false when there is no presenter.</summary>
        protected bool ShowViewModel<TViewModel>() where TViewModel : IMvxViewModel
        {
            // The stub calls the registered presenter itself, unlike MvvmCross, which sends the
            // request through its view dispatcher.
            if (!Mvx.TryResolve<IMvxViewPresenter>(out var presenter))
            {
                return false;
            }
            presenter.Show(typeof(TViewModel));
            return true;
        }

        /// <summary>Asks the registered presenter to close the view model's page; false when there is no presenter.</summary>
        protected bool Close(IMvxViewModel viewModel)
        {
            if (!Mvx.TryResolve<IMvxViewPresenter>(out var presenter))
            {
                return false;
            }
            presenter.Close(viewModel);
            return true;
        }

        private static string PropertyName<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }
            throw new ArgumentException("Expected a property expression such as () => Name.", nameof(property));
        }
    }

    public interface IMvxViewModel
    {
        void Start();
    }

    public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel
    {
        public virtual void Start()
        {
        }
    }

    public interface IMvxCommand : ICommand
    {
        void Execute();

        bool CanExecute();

        void RaiseCanExecuteChanged();
    }

    public class MvxCommand : IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute)
            : this(execute, null)
        {
        }

        public MvxCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute() => _canExecute == null || _canExecute();

        public bool CanExecute(object parameter) => CanExecute();

        public void Execute()
        {
            if (CanExecute())
            {
                _execute();
            }
        }

        public void Execute(object parameter) => Execute();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class MvxCommand<T> : IMvxCommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute() => CanExecute(null);

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Convert(parameter));

        public void Execute() => Execute(null);

        public void Execute(object parameter)
        {
            var argument = Convert(parameter);
            if (_canExecute == null || _canExecute(argument))
            {
                _execute(argument);
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        private static T Convert(object parameter)
        {
            if (parameter == null)
            {
                return default;
            }
            if (parameter is T typed)
            {
                return typed;
            }
            return (T)System.Convert.ChangeType(parameter, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    /// <summary>The app start registered by RegisterAppStart: shows TViewModel.</summary>
    public class MvxAppStart<TViewModel> : MvxNavigatingObject, IMvxAppStart where TViewModel : IMvxViewModel
    {
        public void Start(object hint = null)
        {
            ShowViewModel<TViewModel>();
        }
    }

    public class MvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>The concrete classes with a public constructor in the application's own assembly.</summary>
        protected IEnumerable<Type> CreatableTypes()
        {
            return CreatableTypes(GetType().Assembly);
        }

        protected IEnumerable<Type> CreatableTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => t.IsClass && !t.IsAbstract && t.IsPublic && !t.ContainsGenericParameters)
                .Where(t => t.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Length > 0);
        }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            RegisterAppStart(new MvxAppStart<TViewModel>());
        }

        protected void RegisterAppStart(IMvxAppStart appStart)
        {
            Mvx.RegisterSingleton<IMvxAppStart>(appStart);
        }
    }
}

namespace MvvmCross.Core.Views
{
    /// <summary>Shows and closes the views of view models; set with Mvx.RegisterSingleton&lt;IMvxViewPresenter&gt;.</summary>
    public interface IMvxViewPresenter
    {
        /// <summary>
        /// This presenter takes only the view-model type and closes with a direct Close call,
        /// unlike MvvmCross's IMvxViewPresenter, whose Show gets an MvxViewModelRequest and which
        /// closes through ChangePresentation with a presentation hint.
        /// </summary>
        void Show(Type viewModelType);

        void Close(MvvmCross.Core.ViewModels.IMvxViewModel viewModel);
    }
}
