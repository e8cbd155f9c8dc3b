// Stand-in for the KBEngine client plugin's Entity base: server properties, base calls, server calls to the client.
namespace KBEngine
{
    using System.Collections.Generic;

    public class Entity
    {
        public int id;
        public string className = "";

        readonly Dictionary<string, object> defined = new Dictionary<string, object>();

        /// <summary>Runs once the entity and its properties have arrived from the server.</summary>
        public virtual void __init__()
        {
        }

        public virtual void onDestroy()
        {
        }

        public object getDefinedProperty(string name)
        {
            object v;
            lock (defined)
            {
                return defined.TryGetValue(name, out v) ? v : null;
            }
        }

        /// <summary>Calls a method of this entity's server-side part; the arguments keep their types on the wire.</summary>
        public void baseCall(string methodName, params object[] arguments)
        {
            KBEngineApp app = KBEngineApp.app;
            if (app == null || !app.sendBaseCall(id, methodName, arguments ?? new object[0]))
            {
                Dbg.ERROR_MSG(className + "::baseCall(" + methodName + "): not connected to the server");
            }
        }

        internal void setDefinedProperties(Dictionary<string, object> props)
        {
            lock (defined)
            {
                foreach (KeyValuePair<string, object> kv in props)
                {
                    defined[kv.Key] = kv.Value;
                }
            }
        }

        /// <summary>A server property update: the value is stored first, then set_&lt;name&gt;(old) runs where defined.</summary>
        internal void onUpdateProperty(string name, object value)
        {
            object old;
            lock (defined)
            {
                defined.TryGetValue(name, out old);
                defined[name] = value;
            }
            // C# property setters share the set_ prefix; only plain methods count.
            var setter = System.Array.FindAll(Event.findMethods(GetType(), "set_" + name), m => !m.IsSpecialName);
            if (setter.Length > 0)
            {
                Event.invoke(this, setter, new object[] { old }, className + "::set_" + name);
            }
        }

        /// <summary>A server call to the client: the entity's method of that name runs with the decoded arguments.</summary>
        internal void onRemoteMethodCall(string methodName, object[] args)
        {
            var methods = Event.findMethods(GetType(), methodName);
            if (methods.Length == 0)
            {
                Dbg.ERROR_MSG(className + "::onRemoteMethodCall: no method " + methodName);
                return;
            }
            Event.invoke(this, methods, args, className + "::" + methodName);
        }
    }
}
