// Stands in for Syncfusion's UpDown: a number box stepped by the arrow keys and the mouse wheel.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Syncfusion.Windows.Shared
{
    public class UpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(UpDown),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((UpDown)d).ShowValue(), CoerceValue));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(UpDown),
            new PropertyMetadata(double.MinValue, (d, e) => d.CoerceValue(ValueProperty)));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(UpDown),
            new PropertyMetadata(double.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));
        public static readonly DependencyProperty NumberDecimalDigitsProperty = DependencyProperty.Register("NumberDecimalDigits", typeof(int), typeof(UpDown),
            new PropertyMetadata(2, (d, e) => ((UpDown)d).ShowValue()));

        public UpDown()
        {
            HorizontalContentAlignment = HorizontalAlignment.Right;
            ShowValue();
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public int NumberDecimalDigits
        {
            get { return (int)GetValue(NumberDecimalDigitsProperty); }
            set { SetValue(NumberDecimalDigitsProperty, value); }
        }

        private int Digits => Math.Max(0, Math.Min(15, NumberDecimalDigits));

        private static object CoerceValue(DependencyObject d, object value)
        {
            var box = (UpDown)d;
            return Math.Max(box.MinValue, Math.Min(box.MaxValue, (double)value));
        }

        private void ShowValue()
        {
            Text = Value.ToString("F" + Digits, CultureInfo.CurrentCulture);
        }

        // Typed text becomes the value on Enter or when the box loses focus; text that is no number is replaced by the value.
        private void Commit()
        {
            if (double.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out double typed))
                Value = Math.Round(typed, Digits);
            ShowValue();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Commit();
                // Arrow keys always step by 1 in this stub, and the mouse wheel below does the
                // same, unlike Syncfusion's UpDown, which steps by its Step property.
                Value += e.Key == Key.Up ? 1 : -1;
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
                Commit();
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (IsKeyboardFocusWithin)
            {
                Value += Math.Sign(e.Delta);
                e.Handled = true;
            }
            base.OnMouseWheel(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            Commit();
            base.OnLostKeyboardFocus(e);
        }
    }
}
