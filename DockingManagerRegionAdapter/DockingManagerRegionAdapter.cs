/*
 * Connects a Prism region to a Syncfusion DockingManager, so views added to the region show up as
 * docked windows and closing a window removes it from both. Adapt hooks the region's Views
 * collection, the manager's two close events and the region's navigation. A close, from either
 * event, drops the control from the manager and the region, then publishes a "WINDOW_CLOSE"
 * AppEvent carrying the control's Name. After navigation, the matching view becomes the manager's
 * active window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using System.Linq;
using Prism.Regions;
using Syncfusion.Windows.Tools.Controls;
using Prism.Events;
using System;
using Common;

namespace DockingManagerRegionAdapter
{
    public class DockingManagerRegionAdapter : RegionAdapterBase<DockingManager>
    {
        DocumentContainer container;
        DockingManager Docking;
        private IRegion _region;
        private IEventAggregator _ea;

        public DockingManagerRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory, IEventAggregator ea)
            : base(regionBehaviorFactory)
        {
            _ea = ea;
        }

        protected override void Adapt(IRegion region, DockingManager regionTarget)
        {
            Docking = regionTarget;

            region.Views.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // All views are walked on every Add, not just the new ones, so the Contains
                    // check is what stops a control from being added twice; each view must be a
                    // UserControl or the cast throws.
                    foreach (UserControl item in region.Views.Cast<UserControl>())
                    {
                        if (!regionTarget.Children.Contains(item))
                        {
                            regionTarget.BeginInit();
                            regionTarget.Children.Add(item);
                            regionTarget.EndInit();
                        }
                    }
                }
            };

            regionTarget.WindowClosing += (object sender, WindowClosingEventArgs args) =>
            {
                UserControl control = args.TargetItem as UserControl;

                regionTarget.BeginInit();
                regionTarget.Children.Remove(control as FrameworkElement);
                regionTarget.EndInit();
                // The control leaves the region as well as the manager, so the region's Views no
                // longer lists a closed window.
                region.Remove(control);

                AppData data = new AppData("WINDOW_CLOSE", control.Name);
                _ea.GetEvent<AppEvent>().Publish(data);
            };

            // Same teardown as WindowClosing, for closes started from the close button.
            regionTarget.CloseButtonClick += (object sender, CloseButtonEventArgs args) =>
            {
                UserControl control = args.TargetItem as UserControl;

                regionTarget.BeginInit();
                regionTarget.Children.Remove(control as FrameworkElement);
                regionTarget.EndInit();
                region.Remove(control);

                AppData data = new AppData("WINDOW_CLOSE", control.Name);
                _ea.GetEvent<AppEvent>().Publish(data);
            };

            regionTarget.ActiveWindowChanged += RegionTarget_ActiveWindowChanged;

            // The region's own docking manager comes as the sender, as one adapter serves every
            // DockingManager region.
            region.NavigationService.Navigated += (s, e) => RegionTarget_Navigated(regionTarget, e);

            container = regionTarget.DocContainer as DocumentContainer;
        }

        private void RegionTarget_Navigated(object sender, RegionNavigationEventArgs e)
        {
            foreach (var item in e.NavigationContext.NavigationService.Region.Views)
            {
                if (item != null)
                {
                    // A view is matched by its ToString text ending with a dot plus the URI, so
                    // navigating to "MainView" selects a view whose text is "App.Views.MainView".
                    if (item.ToString().EndsWith("." + e.Uri.OriginalString))
                    {
                        ((DockingManager)sender).ActiveWindow = item as FrameworkElement;
                    }
                }
            }
        }

        private void RegionTarget_ActiveWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        protected override IRegion CreateRegion()
        {
            // An AllActiveRegion keeps every added view active at once, which suits several docked
            // windows shown together.
            _region = new AllActiveRegion();
            return _region;
        }
    }
}
