// Stand-in for the Blend behaviour base: a behaviour is attached to one object at a time and told when it is attached
// and detached.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// Derives from DependencyObject, where the Blend class derives from Animatable.
    /// </summary>
    public abstract class Behavior : DependencyObject
    {
        private readonly Type associatedType;
        private DependencyObject associatedObject;

        internal Behavior(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject
        {
            get { return associatedObject; }
        }

        /// <summary>
        /// Attach and Detach are internal here; the Blend class makes them public.
        /// </summary>
        internal void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == associatedObject)
                return;
            if (associatedObject != null)
                throw new InvalidOperationException("The behavior is already attached to another object.");
            if (dependencyObject != null && !associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException("The behavior cannot be attached to an object of type " + dependencyObject.GetType().FullName + ".");
            associatedObject = dependencyObject;
            if (dependencyObject != null)
                OnAttached();
        }

        internal void Detach()
        {
            if (associatedObject == null)
                return;
            OnDetaching();
            associatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
