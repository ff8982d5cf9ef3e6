// Stands in for Syncfusion's SfSkinManager and its VisualStyles names: a style gives a window its colours.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.SfSkinManager
{
    public enum VisualStyles
    {
        Default,
        Metro,
        Blend,
        Office2016White,
        Office2016Colorful,
        VisualStudio2015
    }

    public class SfSkinManager
    {
        public static readonly DependencyProperty VisualStyleProperty = DependencyProperty.RegisterAttached("VisualStyle", typeof(VisualStyles), typeof(SfSkinManager),
            new FrameworkPropertyMetadata(VisualStyles.Default, FrameworkPropertyMetadataOptions.Inherits, OnVisualStyleChanged));

        // Background and text colour of each style; Default keeps the control's own colours.
        private static readonly Dictionary<VisualStyles, Color[]> StyleColors = new Dictionary<VisualStyles, Color[]>
        {
            { VisualStyles.Metro, new[] { Color.FromRgb(0xFF, 0xFF, 0xFF), Color.FromRgb(0x33, 0x33, 0x33) } },
            { VisualStyles.Blend, new[] { Color.FromRgb(0x3C, 0x3C, 0x3C), Color.FromRgb(0xEE, 0xEE, 0xEE) } },
            { VisualStyles.Office2016White, new[] { Color.FromRgb(0xFF, 0xFF, 0xFF), Color.FromRgb(0x26, 0x26, 0x26) } },
            { VisualStyles.Office2016Colorful, new[] { Color.FromRgb(0xE6, 0xEE, 0xF7), Color.FromRgb(0x26, 0x26, 0x26) } },
            { VisualStyles.VisualStudio2015, new[] { Color.FromRgb(0x2D, 0x2D, 0x30), Color.FromRgb(0xF1, 0xF1, 0xF1) } },
        };

        public static void SetVisualStyle(DependencyObject obj, VisualStyles value) => obj.SetValue(VisualStyleProperty, value);

        private static void OnVisualStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only the element the style was set on is recoloured; its children inherit the text colour.
            if (!(d is Control control) || d.ReadLocalValue(VisualStyleProperty) == DependencyProperty.UnsetValue)
                return;
            if (StyleColors.TryGetValue((VisualStyles)e.NewValue, out Color[] pair))
            {
                // This stub only sets two solid brushes on the element itself, unlike Syncfusion's
                // SfSkinManager, which applies the theme's styles to the controls so that they are
                // restyled as well as recoloured.
                control.Background = new SolidColorBrush(pair[0]);
                control.Foreground = new SolidColorBrush(pair[1]);
            }
            else
            {
                control.ClearValue(Control.BackgroundProperty);
                control.ClearValue(Control.ForegroundProperty);
            }
        }
    }
}
