// Stand-in for Prism's regions (Prism.Regions: regions, navigation, region manager): called members only.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using Unity;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Regions
{
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
    }

    public interface IRegion
    {
        string Name { get; set; }
        IViewsCollection Views { get; }
        IRegionNavigationService NavigationService { get; }
        void Add(object view);
        void Remove(object view);
    }

    public class Region : IRegion
    {
        private class ViewsCollection : ObservableCollection<object>, IViewsCollection
        {
        }

        private readonly ViewsCollection views = new ViewsCollection();

        public Region()
        {
            NavigationService = new RegionNavigationService(this);
        }

        public string Name { get; set; }
        public IViewsCollection Views => views;
        public IRegionNavigationService NavigationService { get; }

        public void Add(object view)
        {
            // The same view can go into the region twice here. Prism's Region throws
            // InvalidOperationException when the view is already in it.
            views.Add(view);
        }

        public void Remove(object view)
        {
            // A view that is not in the region is passed over in silence. Prism's Region throws
            // ArgumentException for it.
            views.Remove(view);
        }
    }

    /// <summary>A region whose views are all shown at once (this stand-in has no activation, so every region is).</summary>
    public class AllActiveRegion : Region
    {
    }

    public interface IRegionNavigationService
    {
        IRegion Region { get; }
        event EventHandler<RegionNavigationEventArgs> Navigated;
    }

    public class RegionNavigationService : IRegionNavigationService
    {
        public RegionNavigationService(IRegion region)
        {
            Region = region;
        }

        public IRegion Region { get; }
        public event EventHandler<RegionNavigationEventArgs> Navigated;

        internal void RaiseNavigated(Uri uri)
        {
            Navigated?.Invoke(this, new RegionNavigationEventArgs(new NavigationContext(this, uri)));
        }
    }

    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri)
        {
            NavigationService = navigationService;
            Uri = uri;
        }

        public IRegionNavigationService NavigationService { get; }
        public Uri Uri { get; }
    }

    public class RegionNavigationEventArgs : EventArgs
    {
        public RegionNavigationEventArgs(NavigationContext navigationContext)
        {
            NavigationContext = navigationContext;
        }

        public NavigationContext NavigationContext { get; }
        public Uri Uri => NavigationContext.Uri;
    }

    /// <summary>Views registered for regions by name, waiting for their regions or added to them at once.</summary>
    public class RegionViewRegistry
    {
        private readonly List<KeyValuePair<string, Type>> registrations = new List<KeyValuePair<string, Type>>();

        /// <summary>Raised with the region name and view type of each new registration.</summary>
        public event Action<string, Type> ContentRegistered;

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            registrations.Add(new KeyValuePair<string, Type>(regionName, viewType));
            ContentRegistered?.Invoke(regionName, viewType);
        }

        public IEnumerable<Type> GetContents(string regionName)
        {
            return registrations.Where(r => r.Key == regionName).Select(r => r.Value).ToList();
        }
    }

    public interface IRegionManager
    {
        void RegisterViewWithRegion(string regionName, Type viewType);
        void RequestNavigate(string regionName, string source);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        // The application's region manager, set by the bootstrapper before the shell names any region.
        private static RegionManager appRegionManager;

        private readonly IUnityContainer container;
        private readonly RegionViewRegistry registry;
        private readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();

        public RegionManager(IUnityContainer container, RegionViewRegistry registry)
        {
            this.container = container;
            this.registry = registry;
        }

        public static string GetRegionName(DependencyObject target)
        {
            return (string)target.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject target, string value)
        {
            target.SetValue(RegionNameProperty, value);
        }

        internal static void SetAppRegionManager(RegionManager regionManager)
        {
            appRegionManager = regionManager;
        }

        private static void OnRegionNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(target))
                return;
            // The region is made the moment the name is set, and each later change of the name
            // makes another. Prism defers creation to a region behavior that can wait for the
            // control to load.
            appRegionManager.CreateRegion(target);
        }

        private void CreateRegion(DependencyObject target)
        {
            IRegionAdapter adapter = container.Resolve<RegionAdapterMappings>().GetMapping(target.GetType());
            IRegion region = adapter.Initialize(target, GetRegionName(target));
            regions.Add(region.Name, region);
        }

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            registry.RegisterViewWithRegion(regionName, viewType);
        }

        /// <summary>
        /// Shows the view registered for navigation as <paramref name="source"/>: a view of that type
        /// already in the region is reused, else one is made from the container and added.
        /// </summary>
        public void RequestNavigate(string regionName, string source)
        {
            if (!regions.TryGetValue(regionName, out IRegion region))
                return;
            Type viewType = container.Registrations.First(r => r.RegisteredType == typeof(object) && r.Name == source).MappedToType;
            if (!region.Views.Any(v => v.GetType() == viewType))
                region.Add(container.Resolve<object>(source));
            ((RegionNavigationService)region.NavigationService).RaiseNavigated(new Uri(source, UriKind.Relative));
        }
    }
}
