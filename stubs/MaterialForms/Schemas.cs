// Stand-in for MaterialForms' form and schemas (MaterialForm, CaptionSchema, StringSchema, SelectionSchema).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MaterialDesignThemes.Wpf;

namespace MaterialForms
{
    public abstract class SchemaBase
    {
        public string Name { get; set; }
        /// <summary>The key of the schema's value in GetValuesDictionary; schemas without one give none.</summary>
        public string Key { get; set; }
        public PackIconKind IconKind { get; set; }
        public abstract object GetValue();
        internal abstract FrameworkElement CreateView();

        // A field's name as a label above it.
        internal FrameworkElement Labelled(FrameworkElement field)
        {
            return new StackPanel { Margin = new Thickness(0, 4, 0, 4), Children = { new TextBlock { Text = Name }, field } };
        }

        internal Binding ValueBinding()
        {
            return new Binding("Value") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
        }
    }

    /// <summary>A line of text.</summary>
    public class CaptionSchema : SchemaBase
    {
        public override object GetValue() => Name;

        internal override FrameworkElement CreateView()
        {
            return new TextBlock { Text = Name, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 4) };
        }
    }

    /// <summary>A text box.</summary>
    public class StringSchema : SchemaBase
    {
        public string Value { get; set; }
        public override object GetValue() => Value;

        internal override FrameworkElement CreateView()
        {
            var box = new TextBox();
            box.SetBinding(TextBox.TextProperty, ValueBinding());
            return Labelled(box);
        }
    }

    /// <summary>A choice among Items; Value is the chosen item.</summary>
    public class SelectionSchema : SchemaBase
    {
        public object Value { get; set; }
        public IEnumerable<object> Items { get; set; }
        public override object GetValue() => Value;

        internal override FrameworkElement CreateView()
        {
            var combo = new ComboBox { ItemsSource = Items };
            combo.SetBinding(ComboBox.SelectedItemProperty, ValueBinding());
            return Labelled(combo);
        }
    }

    public class MaterialForm
    {
        public ObservableCollection<SchemaBase> Children { get; } = new ObservableCollection<SchemaBase>();

        /// <summary>Key to value of each schema that has a key.</summary>
        public Dictionary<string, object> GetValuesDictionary()
        {
            return Children.Where(c => c.Key != null).ToDictionary(c => c.Key, c => c.GetValue());
        }
    }
}
