// Stands in for Syncfusion's ButtonAdv: a button showing its Label.
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    public class ButtonAdv : Button
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(ButtonAdv),
            new PropertyMetadata(null, (d, e) => ((ButtonAdv)d).Content = e.NewValue));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
    }
}
