/*
 * Selects all text of the attached TextBox when it is double-clicked. The handler is subscribed in
 * OnAttached and removed in OnDetaching, so a detached behavior stops reacting to that box.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace DiffAmpCalc.Services
{
    class DoubleClickBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            AssociatedObject.MouseDoubleClick += AssociatedObject_MouseDoubleClick;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseDoubleClick -= AssociatedObject_MouseDoubleClick;
            base.OnDetaching();
        }

        private void AssociatedObject_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AssociatedObject.SelectAll();
        }
    }
}
