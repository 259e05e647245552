using System;
using System.Windows;
using System.Windows.Controls;

namespace brataza.UIControls
{
    public class Button3 :Button
    {
        public static readonly DependencyProperty IsActivedProperty;

        static Button3()
        {
            IsActivedProperty = DependencyProperty.Register("IsActived", typeof(Boolean), typeof(Button3), new PropertyMetadata(false, PropertyChangedCallback));

            DefaultStyleKeyProperty.OverrideMetadata(
               typeof(Button3), new FrameworkPropertyMetadata(typeof(Button3)));
        }

        public bool IsActived
        {
            get { return (Boolean)GetValue(IsActivedProperty); }
            set { SetValue(IsActivedProperty, value); }
        }

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
