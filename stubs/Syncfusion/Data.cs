// Stands in for Syncfusion.Data's grid view (filter, records, groups) and Group.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using Syncfusion.UI.Xaml.Grid;

namespace Syncfusion.Data
{
    /// <summary>The rows an SfDataGrid shows: its items after the filter, and their top-level groups.</summary>
    public class CollectionViewAdv
    {
        private readonly SfDataGrid grid;

        internal CollectionViewAdv(SfDataGrid grid) { this.grid = grid; }

        private ItemCollection items => grid.Items;

        /// <summary>Applied by RefreshFilter.</summary>
        public Predicate<object> Filter { get; set; }

        public IList<object> Records => items.Cast<object>().ToList();

        public IReadOnlyList<Group> Groups => (items.Groups ?? Enumerable.Empty<object>()).OfType<CollectionViewGroup>().Select(grid.GroupOf).ToList();

        public void RefreshFilter(bool clearSelection)
        {
            if (items.Filter != Filter)
                items.Filter = Filter;
            else
                items.Refresh();
            if (clearSelection)
                grid.UnselectAll();
        }
    }

    /// <summary>A group of rows; IsExpanded is what its expander in the grid shows.</summary>
    public class Group : INotifyPropertyChanged
    {
        private bool isExpanded;

        public Group(object key) { Key = key; }

        public object Key { get; }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value)
                    return;
                isExpanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExpanded"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
