using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZALRAZO.Utils
{
    /// <summary>
    /// Finds the implementation of a framework interface among the loaded assemblies, so that
    /// callers need not know the class (e.g. <c>Get&lt;ILogging&gt;()</c> gives the
    /// <see cref="Log.Logging"/> instance).
    /// </summary>
    public static class Implementator
    {
        static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
        static readonly object _locker = new object();

        /// <summary>
        /// The one shared instance of the first concrete class implementing
        /// <typeparamref name="T"/> that has a public parameterless constructor, or null when
        /// there is none.
        /// </summary>
        public static T Get<T>() where T : class
        {
            lock (_locker)
            {
                object instance;
                if (!_instances.TryGetValue(typeof(T), out instance) || instance == null)
                {
                    Type type = FindTypes(typeof(T)).FirstOrDefault(t => t.GetConstructor(Type.EmptyTypes) != null);
                    instance = (type != null) ? Activator.CreateInstance(type) : null;
                    if (instance != null)
                        _instances[typeof(T)] = instance;
                }
                return instance as T;
            }
        }

        /// <summary>
        /// The concrete class implementing <paramref name="interfaceType"/> whose name (or full
        /// name) is <paramref name="typeName"/>; with a null name, the first one found. Null when
        /// there is none.
        /// </summary>
        public static Type GetTypeImplementing(Type interfaceType, string typeName)
        {
            foreach (Type type in FindTypes(interfaceType))
            {
                if (typeName == null || type.Name == typeName || type.FullName == typeName)
                    return type;
            }
            return null;
        }

        static IEnumerable<Type> FindTypes(Type interfaceType)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && interfaceType.IsAssignableFrom(type))
                        yield return type;
                }
            }
        }
    }
}
