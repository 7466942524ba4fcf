// Stand-in for the Blend Interaction class: the attached collection of behaviours of an object.
namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        /// <summary>
        /// No change callback here, unlike Blend's, which attaches the collection to the object;
        /// here the collection gets its owner when it is made.
        /// </summary>
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("Behaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            BehaviorCollection behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
