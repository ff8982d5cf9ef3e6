// Stands in for Syncfusion's SfDataGrid, its column types, grouping and selection event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Syncfusion.Data;

namespace Syncfusion.UI.Xaml.Grid
{
    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);

    public class GridSelectionChangedEventArgs : EventArgs
    {
    }

    /// <summary>Groups the rows by the value of the named property.</summary>
    public class GroupColumnDescription
    {
        public string ColumnName { get; set; }
    }

    /// <summary>
    /// A DataGrid with Syncfusion's View (filter, records, groups), grouping by
    /// GroupColumnDescriptions shown as expanders, and SelectionChanged with grid arguments.
    /// </summary>
    public class SfDataGrid : DataGrid
    {
        private readonly Dictionary<object, Group> groups = new Dictionary<object, Group>();

        public SfDataGrid()
        {
            // Like Syncfusion's grid: no edits unless AllowEditing, no new-row or delete rows.
            IsReadOnly = true;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            GroupColumnDescriptions = new ObservableCollection<GroupColumnDescription>();
            GroupColumnDescriptions.CollectionChanged += (s, e) => ApplyGrouping();
        }

        public CollectionViewAdv View { get; private set; }

        public bool AllowEditing
        {
            get { return !IsReadOnly; }
            set { IsReadOnly = !value; }
        }

        public ObservableCollection<GroupColumnDescription> GroupColumnDescriptions { get; }

        public GridColumnDragDropController GridColumnDragDropController { get; set; }

        public new event GridSelectionChangedEventHandler SelectionChanged;

        public void ExpandGroup(Group group)
        {
            group.IsExpanded = true;
        }

        // One Group per key, so a group keeps its expanded state while the rows are regrouped.
        internal Group GroupOf(CollectionViewGroup viewGroup)
        {
            if (!groups.TryGetValue(viewGroup.Name, out Group group))
                groups[viewGroup.Name] = group = new Group(viewGroup.Name);
            return group;
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            View = newValue == null ? null : new CollectionViewAdv(this);
        }

        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs());
        }

        private void ApplyGrouping()
        {
            Items.GroupDescriptions.Clear();
            foreach (GroupColumnDescription description in GroupColumnDescriptions)
                Items.GroupDescriptions.Add(new PropertyGroupDescription(description.ColumnName));
            if (GroupStyle.Count == 0)
                GroupStyle.Add(MakeGroupStyle());
        }

        // Each group is an expander headed by its key, bound to the group's IsExpanded.
        private GroupStyle MakeGroupStyle()
        {
            var expander = new FrameworkElementFactory(typeof(Expander));
            expander.SetBinding(DataContextProperty, new Binding { Converter = new ViewGroupConverter(this) });
            expander.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("Key"));
            expander.SetBinding(Expander.IsExpandedProperty, new Binding("IsExpanded") { Mode = BindingMode.TwoWay });
            expander.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var style = new Style(typeof(GroupItem));
            style.Setters.Add(new Setter(TemplateProperty, new ControlTemplate(typeof(GroupItem)) { VisualTree = expander }));
            return new GroupStyle { ContainerStyle = style };
        }

        private class ViewGroupConverter : IValueConverter
        {
            private readonly SfDataGrid grid;

            public ViewGroupConverter(SfDataGrid grid) { this.grid = grid; }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => value is CollectionViewGroup viewGroup ? grid.GroupOf(viewGroup) : value;

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                => Binding.DoNothing;
        }
    }

    /// <summary>Text column showing the MappingName property under HeaderText.</summary>
    public class GridTextColumn : DataGridTextColumn
    {
        public string MappingName
        {
            get { return SortMemberPath; }
            set { SortMemberPath = value; Binding = new Binding(value); }
        }

        public string HeaderText
        {
            get { return Header as string; }
            set { Header = value; }
        }

        public bool AllowEditing
        {
            get { return !IsReadOnly; }
            set { IsReadOnly = !value; }
        }
    }

    /// <summary>Check box column bound to the MappingName property.</summary>
    public class GridCheckBoxColumn : DataGridCheckBoxColumn
    {
        public string MappingName
        {
            get { return SortMemberPath; }
            // The tick goes to the row at once, not when the row is committed.
            set { SortMemberPath = value; Binding = new Binding(value) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }; }
        }

        public string HeaderText
        {
            get { return Header as string; }
            set { Header = value; }
        }

        public bool AllowEditing
        {
            get { return !IsReadOnly; }
            set { IsReadOnly = !value; }
        }
    }

    /// <summary>Column whose cells come from CellTemplate or CellTemplateSelector; MappingName names the value sorted and exported.</summary>
    public class GridTemplateColumn : DataGridTemplateColumn
    {
        public string MappingName
        {
            get { return SortMemberPath; }
            set { SortMemberPath = value; }
        }

        public string HeaderText
        {
            get { return Header as string; }
            set { Header = value; }
        }

        public bool AllowEditing
        {
            get { return !IsReadOnly; }
            set { IsReadOnly = !value; }
        }
    }
}
