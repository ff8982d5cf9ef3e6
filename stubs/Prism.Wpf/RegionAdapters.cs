// Stand-in for Prism's region adapters and region behaviors (Prism.Regions): called members only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using Unity;

namespace Prism.Regions
{
    public interface IRegionBehavior
    {
        IRegion Region { get; set; }
        void Attach();
    }

    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);
        IRegionBehavior CreateFromKey(string key);
    }

    /// <summary>Behaviors by key, attached to every region an adapter makes; each is made from the container.</summary>
    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly IUnityContainer container;
        private readonly Dictionary<string, Type> behaviorTypes = new Dictionary<string, Type>();

        public RegionBehaviorFactory(IUnityContainer container)
        {
            this.container = container;
        }

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            behaviorTypes.TryAdd(behaviorKey, behaviorType);
        }

        public IRegionBehavior CreateFromKey(string key)
        {
            return (IRegionBehavior)container.Resolve(behaviorTypes[key]);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return behaviorTypes.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Adds the views registered with RegisterViewWithRegion to its region, now and later.</summary>
    public class AutoPopulateRegionBehavior : IRegionBehavior
    {
        public const string BehaviorKey = "AutoPopulate";

        private readonly RegionViewRegistry registry;
        private readonly IUnityContainer container;

        public AutoPopulateRegionBehavior(RegionViewRegistry registry, IUnityContainer container)
        {
            this.registry = registry;
            this.container = container;
        }

        public IRegion Region { get; set; }

        public void Attach()
        {
            foreach (Type viewType in registry.GetContents(Region.Name))
                Region.Add(container.Resolve(viewType));
            registry.ContentRegistered += (regionName, viewType) =>
            {
                if (regionName == Region.Name)
                    Region.Add(container.Resolve(viewType));
            };
        }
    }

    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }

    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
        {
            RegionBehaviorFactory = regionBehaviorFactory;
        }

        public IRegionBehaviorFactory RegionBehaviorFactory { get; }

        public IRegion Initialize(object regionTarget, string regionName)
        {
            IRegion region = CreateRegion();
            region.Name = regionName;
            Adapt(region, (T)regionTarget);
            foreach (string key in RegionBehaviorFactory)
            {
                IRegionBehavior behavior = RegionBehaviorFactory.CreateFromKey(key);
                behavior.Region = region;
                behavior.Attach();
            }
            return region;
        }

        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();
    }

    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            mappings.Add(controlType, adapter);
        }

        /// <summary>The adapter of the control's type or of its nearest base type that has one.</summary>
        public IRegionAdapter GetMapping(Type controlType)
        {
            for (Type type = controlType; type != null; type = type.BaseType)
            {
                if (mappings.TryGetValue(type, out IRegionAdapter adapter))
                    return adapter;
            }
            throw new KeyNotFoundException("No region adapter is mapped for " + controlType.FullName);
        }
    }

    /// <summary>Shows the region's views as the items of an ItemsControl (e.g. the ribbon's tabs).</summary>
    public class ItemsControlRegionAdapter : RegionAdapterBase<ItemsControl>
    {
        public ItemsControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ItemsControl regionTarget)
        {
            // Only Add and Remove are copied into Items, so a Reset, Replace or Move of the
            // region's views changes nothing shown. Prism's adapter instead sets the control's
            // ItemsSource to the region's views.
            region.Views.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                    foreach (object view in e.NewItems)
                        regionTarget.Items.Add(view);
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                    foreach (object view in e.OldItems)
                        regionTarget.Items.Remove(view);
            };
        }

        protected override IRegion CreateRegion()
        {
            return new AllActiveRegion();
        }
    }
}
