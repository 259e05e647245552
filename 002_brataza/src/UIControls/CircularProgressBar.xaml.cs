using System.Windows;
using System.Windows.Controls;

namespace brataza.UIControls
{
    public partial class CircularProgressBar : UserControl
    {
        public CircularProgressBar()
        {
            InitializeComponent();
        }
    }
}
