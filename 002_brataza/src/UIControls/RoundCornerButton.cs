using System.Windows;
using System.Windows.Controls;

namespace brataza.UIControls
{
    /// <summary>
    ///   <para>RoundCornerButton control, corner can be round with specified radius.</para>
    /// </summary>
    public class RoundCornerButton : Button
    {
        /// <summary>
        /// CornerRadius dependency property.
        /// </summary>
        public static DependencyProperty CornerRadiusProperty;

        /// <summary>
        /// static constructor to register:
        /// 1)CornerRadiusProperty: custom dependency property.
        /// 2)Set button's style
        /// </summary>
        static RoundCornerButton()
        {
            CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(double), typeof(RoundCornerButton));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RoundCornerButton), new FrameworkPropertyMetadata(typeof(RoundCornerButton)));
        }
        /// <summary>
        /// Gets or Sets the radius of the round corner.
        /// </summary>
        public double CornerRadius
        {
            get
            {
                return (double)GetValue(CornerRadiusProperty);
            }
            set
            {
                this.SetValue(CornerRadiusProperty, value);
            }
        }
        /// <summary>
        /// Override OnApplyTemplate function.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
