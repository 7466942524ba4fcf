// Stand-in for Silverlight's bridge to the hosting page's script objects: a script object keeps the properties the host
// gives it; a function is a delegate property; an object registered by the application is reached through its scriptable members.
using System.Collections.Generic;
using System.Reflection;

namespace System.Windows.Browser
{
    public class ScriptObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public ScriptObject()
        {
        }

        internal ScriptObject(object managedObject)
        {
            ManagedObject = managedObject;
        }

        /// <summary>
        /// The application object this script object exposes, or null for a page object.
        /// </summary>
        internal object ManagedObject { get; private set; }

        public virtual object GetProperty(string name)
        {
            if (ManagedObject != null)
            {
                PropertyInfo property = ManagedObject.GetType().GetProperty(name);
                if (property != null && IsScriptable(property))
                    return property.GetValue(ManagedObject, null);
            }
            lock (properties)
            {
                object value;
                return properties.TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>
        /// Reads an element of a script array.
        /// </summary>
        public object GetProperty(int index)
        {
            return GetProperty(index.ToString(Globalization.CultureInfo.InvariantCulture));
        }

        public virtual void SetProperty(string name, object value)
        {
            if (ManagedObject != null)
            {
                PropertyInfo property = ManagedObject.GetType().GetProperty(name);
                if (property != null && property.CanWrite && IsScriptable(property))
                {
                    property.SetValue(ManagedObject, value, null);
                    return;
                }
            }
            lock (properties)
                properties[name] = value;
        }

        /// <summary>
        /// Calls the function of that name: a scriptable method of the managed object, or a delegate the host set as
        /// a property. Like the browser bridge, a name that is no function fails with InvalidOperationException.
        /// </summary>
        public virtual object Invoke(string name, params object[] args)
        {
            if (ManagedObject != null)
            {
                foreach (MethodInfo method in ManagedObject.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (method.Name == name && IsScriptable(method) && method.GetParameters().Length == (args == null ? 0 : args.Length))
                        return method.Invoke(ManagedObject, args);
                }
            }
            Delegate function = GetProperty(name) as Delegate;
            if (function == null)
                throw new InvalidOperationException("Failed to Invoke: " + name + ".");
            return function.DynamicInvoke(args);
        }

        private bool IsScriptable(MemberInfo member)
        {
            return member.IsDefined(typeof(ScriptableMemberAttribute), true)
                || ManagedObject.GetType().IsDefined(typeof(ScriptableTypeAttribute), true);
        }
    }
}
