/*
 * Hooks MouseEnter on the element it is attached to. On each entry it calls RaiseMouseOverListItem
 * on the nearest SelectLocatorControl ancestor in the visual tree, passing the original sender and
 * arguments. With no such ancestor, the event is ignored.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    /// <summary>
    /// Behavior that helps bubble events such as MouseOver from ListBoxItems up to a control to beind data
    /// this is used to listen to mouse over events on ListBoxItems and it alerts our custom control that handles
    /// address location for SharePoint lists.
    /// </summary>
    public class MouseOverLocatorItemBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            
            if(AssociatedObject == null) return;

            // Removing the handler first keeps a single subscription if OnAttached runs again for
            // the same element.
            AssociatedObject.MouseEnter -= AssociatedObject_MouseEnter;
            AssociatedObject.MouseEnter += AssociatedObject_MouseEnter;  
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                // Unsubscribing on detach keeps the element from calling this behavior's handler
                // after the behavior is removed.
                AssociatedObject.MouseEnter -= AssociatedObject_MouseEnter;
            }

            base.OnDetaching();
        }

        void AssociatedObject_MouseEnter(object sender, MouseEventArgs e)
        {
            if (AssociatedObject == null) return;

            // Looked up on every mouse entry rather than cached, so the element must already sit
            // inside a SelectLocatorControl in the visual tree at that moment.
            var locatorControl = FindAncestorOfType<SelectLocatorControl>(AssociatedObject);

            if (locatorControl == null) return;

            locatorControl.RaiseMouseOverListItem(sender, e);
        }

        /// <summary>
        /// Searches the visual tree for an ancestor of a DependencyObject that matches the type provided
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The DependencyObject whose ancestor of Type T we are want to find</param>
        /// <returns></returns>
        public T FindAncestorOfType<T>(DependencyObject obj) where T : DependencyObject
        {
            // Climbs from the parent upward without testing obj itself. It returns the first,
            // nearest ancestor of type T, or null once GetParent runs out at the root.
            while (obj != null)
            {
                obj = VisualTreeHelper.GetParent(obj);

                T retobj = obj as T;
                if (retobj != null)
                    return retobj;
            }
            return null;
        }
    }
}
