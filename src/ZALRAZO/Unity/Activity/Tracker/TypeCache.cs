/*
 * On the first read of types, builds a list of the types of every assembly loaded at that moment.
 * Later reads return the same list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZALRAZO.Unity.Activity.Tracker
{
    /// <summary>
    /// Every type of the loaded assemblies, listed once on first use.
    /// </summary>
    public static class TypeCache
    {
        /// <summary>
        /// Null until first access; assemblies loaded after that are never added.
        /// </summary>
        private static List<Type> _types;

        public static List<Type> types
        {
            get
            {
                if (_types == null)
                {
                    _types = new List<Type>();
                    Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    for (int i = 0; i < assemblies.Length; i++)
                    {
                        Type[] assemblyTypes;
                        try
                        {
                            assemblyTypes = assemblies[i].GetTypes();
                        }
                        catch (ReflectionTypeLoadException e)
                        {
                            // When some types cannot be loaded, the exception's Types array holds
                            // the loadable ones and null for the failed ones, which the null check
                            // below drops.
                            assemblyTypes = e.Types;
                        }

                        for (int j = 0; j < assemblyTypes.Length; j++)
                        {
                            if (assemblyTypes[j] != null)
                            {
                                _types.Add(assemblyTypes[j]);
                            }
                        }
                    }
                }
                // Every caller gets the same List instance, so a change made by one is seen by
                // all.
                return _types;
            }
        }
    }
}
