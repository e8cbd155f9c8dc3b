// Stand-in for the KBEngine client plugin's event bus: named in/out events bound by method name, invoked by reflection.
namespace KBEngine
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// fireIn/fireOut may be called from any thread; both only queue. In-events run in KBEngineApp.process
    /// (processInEvents), out-events in KBEMain's frame (processOutEvents), in the order they were fired. A pass
    /// delivers the events queued when it starts; events fired by handlers wait for the next pass.
    /// </summary>
    public static class Event
    {
        class Pair
        {
            public object obj;
            public string method;
            /// <summary>
            /// The real plugin's Pair keeps the single MethodInfo found at registration and invokes
            /// it as is; this stub keeps every method of the name, inherited and non-public ones
            /// included, and picks one by argument count on each delivery.
            /// </summary>
            public MethodInfo[] candidates;
        }

        class Fired
        {
            public string name;
            public object[] args;
        }

        static readonly Dictionary<string, List<Pair>> eventsIn = new Dictionary<string, List<Pair>>();
        static readonly Dictionary<string, List<Pair>> eventsOut = new Dictionary<string, List<Pair>>();
        static readonly ConcurrentQueue<Fired> firedIn = new ConcurrentQueue<Fired>();
        static readonly ConcurrentQueue<Fired> firedOut = new ConcurrentQueue<Fired>();

        public static bool registerIn(string eventName, object obj, string methodName)
        {
            return register(eventsIn, eventName, obj, methodName);
        }

        public static bool registerOut(string eventName, object obj, string methodName)
        {
            return register(eventsOut, eventName, obj, methodName);
        }

        public static void deregisterIn(object obj)
        {
            deregister(eventsIn, null, obj, null);
        }

        public static void deregisterOut(string eventName, object obj, string methodName)
        {
            deregister(eventsOut, eventName, obj, methodName);
        }

        public static void fireIn(string eventName, params object[] args)
        {
            firedIn.Enqueue(new Fired { name = eventName, args = args ?? new object[0] });
        }

        public static void fireOut(string eventName, params object[] args)
        {
            firedOut.Enqueue(new Fired { name = eventName, args = args ?? new object[0] });
        }

        public static void processInEvents()
        {
            process(firedIn, eventsIn, true);
        }

        public static void processOutEvents()
        {
            process(firedOut, eventsOut, false);
        }

        static bool register(Dictionary<string, List<Pair>> table, string eventName, object obj, string methodName)
        {
            if (string.IsNullOrEmpty(eventName) || obj == null)
            {
                Dbg.ERROR_MSG("Event::register: empty event name or null object for " + methodName);
                return false;
            }
            MethodInfo[] candidates = findMethods(obj.GetType(), methodName);
            if (candidates.Length == 0)
            {
                Dbg.ERROR_MSG("Event::register(" + eventName + "): " + obj.GetType().Name + " has no method " + methodName);
                return false;
            }
            lock (table)
            {
                List<Pair> pairs;
                if (!table.TryGetValue(eventName, out pairs))
                {
                    pairs = new List<Pair>();
                    table.Add(eventName, pairs);
                }
                foreach (Pair p in pairs)
                {
                    if (ReferenceEquals(p.obj, obj) && p.method == methodName)
                    {
                        return true;
                    }
                }
                pairs.Add(new Pair { obj = obj, method = methodName, candidates = candidates });
            }
            return true;
        }

        static void deregister(Dictionary<string, List<Pair>> table, string eventName, object obj, string methodName)
        {
            lock (table)
            {
                foreach (KeyValuePair<string, List<Pair>> kv in table)
                {
                    if (eventName == null || kv.Key == eventName)
                    {
                        kv.Value.RemoveAll(p => ReferenceEquals(p.obj, obj) && (methodName == null || p.method == methodName));
                    }
                }
            }
        }

        static void process(ConcurrentQueue<Fired> queue, Dictionary<string, List<Pair>> table, bool warnUnheard)
        {
            int n = queue.Count;
            Fired fired;
            while (n-- > 0 && queue.TryDequeue(out fired))
            {
                Pair[] pairs;
                lock (table)
                {
                    List<Pair> list;
                    pairs = table.TryGetValue(fired.name, out list) ? list.ToArray() : new Pair[0];
                }
                if (pairs.Length == 0 && warnUnheard)
                {
                    Dbg.WARNING_MSG("Event::fireIn(" + fired.name + "): no listener");
                }
                foreach (Pair p in pairs)
                {
                    invoke(p.obj, p.candidates, fired.args, fired.name);
                }
            }
        }

        /// <summary>All methods of that name on the type and its bases, any access, overrides counted once.</summary>
        internal static MethodInfo[] findMethods(Type type, string name)
        {
            List<MethodInfo> found = new List<MethodInfo>();
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name == name && !found.Exists(f => f.GetBaseDefinition() == m.GetBaseDefinition()))
                    {
                        found.Add(m);
                    }
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// Calls the candidate whose parameter count matches, converting numeric arguments to the parameter types
        /// when they differ. Errors, the handler's own exceptions included, are logged and swallowed.
        /// </summary>
        internal static void invoke(object target, MethodInfo[] candidates, object[] args, string what)
        {
            MethodInfo method = Array.Find(candidates, m => m.GetParameters().Length == args.Length);
            if (method == null)
            {
                Dbg.ERROR_MSG(what + ": " + target.GetType().Name + "." + candidates[0].Name + " does not take " + args.Length + " argument(s)");
                return;
            }
            object[] callArgs;
            try
            {
                callArgs = coerce(method.GetParameters(), args);
            }
            catch (Exception e)
            {
                Dbg.ERROR_MSG(what + ": arguments do not fit " + target.GetType().Name + "." + method.Name + ": " + e.Message);
                return;
            }
            try
            {
                method.Invoke(method.IsStatic ? null : target, callArgs);
            }
            catch (TargetInvocationException e)
            {
                Dbg.ERROR_MSG(what + ": " + target.GetType().Name + "." + method.Name + " threw " + e.InnerException);
            }
            catch (Exception e)
            {
                Dbg.ERROR_MSG(what + ": cannot call " + target.GetType().Name + "." + method.Name + ": " + e);
            }
        }

        static object[] coerce(ParameterInfo[] ps, object[] args)
        {
            object[] result = (object[])args.Clone();
            for (int i = 0; i < ps.Length; i++)
            {
                Type want = ps[i].ParameterType;
                object a = result[i];
                if (a == null || want.IsInstanceOfType(a))
                {
                    continue;
                }
                // The conversions below are extra to this stub: the real plugin passes fired
                // arguments to the method unchanged, so an int sent to a ushort parameter fails
                // there, while here enum and numeric arguments are converted to the parameter
                // type.
                if (want.IsEnum)
                {
                    result[i] = Enum.ToObject(want, a);
                }
                else if (a is IConvertible && typeof(IConvertible).IsAssignableFrom(want))
                {
                    result[i] = Convert.ChangeType(a, want, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            return result;
        }
    }
}
