// Stand-in for Silverlight's FrameworkElement.BindingValidationError (C# 14 extension member), fed by WPF's
// Validation.Error routed event, which bindings raise with NotifyOnValidationError as Silverlight's do.
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace System.Windows
{
    public static class FrameworkElementExtensions
    {
        private sealed class Handlers
        {
            public EventHandler<ValidationErrorEventArgs> BindingValidationError;
        }

        private static readonly ConditionalWeakTable<FrameworkElement, Handlers> handlers = new ConditionalWeakTable<FrameworkElement, Handlers>();

        extension(FrameworkElement element)
        {
            // This is a property rather than an event: += and -= go through get and set and
            // combine delegates, while plain assignment replaces every handler, which
            // Silverlight's event never allows.
            public EventHandler<ValidationErrorEventArgs> BindingValidationError
            {
                get
                {
                    Handlers h;
                    return handlers.TryGetValue(element, out h) ? h.BindingValidationError : null;
                }
                set
                {
                    Handlers h;
                    if (!handlers.TryGetValue(element, out h))
                    {
                        h = handlers.GetValue(element, e => new Handlers());
                        Validation.AddErrorHandler(element, (sender, e) =>
                        {
                            EventHandler<ValidationErrorEventArgs> handler = h.BindingValidationError;
                            if (handler != null)
                                handler(sender, e);
                        });
                    }
                    h.BindingValidationError = value;
                }
            }
        }
    }
}
