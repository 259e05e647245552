/*
 * Search box of the Get Started page: a TextBox that raises the routed Search event, carrying the
 * typed text as the keyword of a SearchEventArgs, when Enter is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace brataza.UIControls
{
    public class SearchTextBox : TextBox
    {
        public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent(
            "Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        public event RoutedEventHandler Search
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                RaiseEvent(new SearchEventArgs(SearchEvent) { Keyword = this.Text });
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
    }
}
