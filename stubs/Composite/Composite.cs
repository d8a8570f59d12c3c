// Stand-in for Prism 2, the Composite Application Library, which can't be had: only the members
// that the HID module and the example shell call.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }
}

namespace Microsoft.Practices.Composite.Regions
{
    public interface IRegion
    {
        IList<object> Views { get; }
        void Add(object view, string viewName);
    }

    public interface IRegionManager
    {
        IDictionary<string, IRegion> Regions { get; }
    }

    /// <summary>
    /// Keeps its views in the order they were added, for the shell to show.
    /// </summary>
    public class Region : IRegion
    {
        private readonly List<object> views = new List<object>();

        public IList<object> Views
        {
            get { return this.views; }
        }

        /// <summary>
        /// This stub ignores viewName and accepts the same name twice. The Prism region throws when
        /// a view of that name is already there.
        /// </summary>
        public void Add(object view, string viewName)
        {
            this.views.Add(view);
        }
    }

    public class RegionManager : IRegionManager
    {
        private readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();

        public IDictionary<string, IRegion> Regions
        {
            get { return this.regions; }
        }
    }
}

namespace Microsoft.Practices.Composite.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : class, new();
    }

    /// <summary>
    /// Gives one event object per type, made the first time it is asked for.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> events = new Dictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : class, new()
        {
            lock (this.events)
            {
                object found;
                if (!this.events.TryGetValue(typeof(TEventType), out found))
                {
                    found = new TEventType();
                    this.events.Add(typeof(TEventType), found);
                }
                return (TEventType)found;
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    public class CompositePresentationEvent<TPayload>
    {
        private Action<TPayload> subscribers;

        /// <summary>
        /// Here the subscriber is held by a strong delegate reference and no token is returned.
        /// Prism's Subscribe keeps only a weak reference by default and returns a
        /// SubscriptionToken.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            this.subscribers += action;
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload> handlers = this.subscribers;
            if (handlers != null)
            {
                handlers(payload);
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return this.canExecuteMethod((T)parameter);
        }

        public void Execute(object parameter)
        {
            this.executeMethod((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            EventHandler handler = this.CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
