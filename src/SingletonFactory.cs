/*
 * Keeps one shared instance per type in a static dictionary that every SingletonFactory object
 * uses, with each access locked on that dictionary. GetInstance only looks up, so it returns null
 * for a type until CreateInstance has been called for it. CreateInstance builds the object with
 * its parameterless constructor on the first call and returns that cached object on every later
 * call.
 */
using System;
using System.Collections.Generic;

namespace Belrabex.Utilities
{
    public class SingletonFactory
    {
        private static readonly Dictionary<Type, object> InstanceMap = new Dictionary<Type, object>();

        public T GetInstance<T>() where T : class, new()
        {
            return (T)GetInstance(typeof(T));
        }

        private static object GetInstance(Type type)
        {
            object ret = null;
            lock (InstanceMap)
            {
                if (InstanceMap.ContainsKey(type))
                {
                    ret = InstanceMap[type];
                }
            }
            return ret;
        }

        public T CreateInstance<T>() where T : class, new()
        {
            return (T)CreateInstance(typeof(T));
        }

        private static object CreateInstance(Type type)
        {
            object ret;

            lock (InstanceMap)
            {
                if (InstanceMap.ContainsKey(type))
                {
                    ret = InstanceMap[type];
                }
                else
                {
                    // Runs inside the lock, so two threads asking for the same new type cannot
                    // both construct it; a constructor that throws leaves nothing cached.
                    ret = Activator.CreateInstance(type);
                    InstanceMap.Add(type, ret);
                }
            }

            return ret;
        }
    }
}
