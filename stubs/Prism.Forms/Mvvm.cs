// Stand-in for Prism's MVVM helpers (Prism.Mvvm, Prism.AppModel, Prism.Behaviors), the members the app calls.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    /// <summary>INotifyPropertyChanged base for view models and models.</summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }
}

namespace Prism.AppModel
{
    /// <summary>Told by the application when it goes to sleep or resumes (page and view model of the shown page).</summary>
    public interface IApplicationLifecycleAware
    {
        void OnResume();
        void OnSleep();
    }
}

namespace Prism.Behaviors
{
    /// <summary>Behavior that remembers the element it is attached to.</summary>
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            AssociatedObject = null;
        }
    }
}

// Namespaces the app imports without using any of their types.
namespace Prism.Commands { internal static class NamespaceMarker { } }
namespace Prism.Events { internal static class NamespaceMarker { } }
namespace Prism.Logging { internal static class NamespaceMarker { } }
namespace Prism.Services { internal static class NamespaceMarker { } }
namespace Prism.Services.Dialogs { internal static class NamespaceMarker { } }
namespace Prism.Navigation.Xaml { internal static class NamespaceMarker { } }
