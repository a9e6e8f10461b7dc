// Stand-in for the uneX.Hurricane framework: the IoC container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using uneX.Hurricane.Attributes;

namespace uneX.Hurricane
{
    public static class IoC
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();

        public static void Register<T>(T instance)
        {
            lock (Sync)
            {
                Instances[typeof(T)] = instance;
            }
        }

        public static T Get<T>(bool throwIfMissing = true)
        {
            var instance = Get(typeof(T));
            if (instance == null && throwIfMissing)
            {
                throw new InvalidOperationException(string.Format("No implementation found for '{0}'", typeof(T)));
            }
            return (T)instance;
        }

        private static object Get(Type type)
        {
            lock (Sync)
            {
                object instance;
                if (Instances.TryGetValue(type, out instance))
                {
                    return instance;
                }

                Type implementation;
                InstanceType instanceType;
                if (!FindImplementation(type, out implementation, out instanceType))
                {
                    return null;
                }

                // There are no request scopes here, so a per-request instance is new on each Get.
                instance = Create(implementation);
                if (instance != null && instanceType == InstanceType.SingleInstance)
                {
                    Instances[type] = instance;
                }
                return instance;
            }
        }

        private static bool FindImplementation(Type type, out Type implementation, out InstanceType instanceType)
        {
            var isAttribute = type.GetCustomAttribute<DefaultImplementationIsAttribute>(false);
            if (isAttribute != null)
            {
                implementation = isAttribute.Type;
                instanceType = isAttribute.InstanceType;
                return true;
            }

            foreach (var candidate in AppDomain.CurrentDomain.GetAssemblies().SelectMany(GetLoadableTypes))
            {
                var ofAttribute = candidate.GetCustomAttribute<DefaultImplementationOfAttribute>(false);
                if (ofAttribute != null && ofAttribute.Type == type)
                {
                    implementation = candidate;
                    instanceType = ofAttribute.InstanceType;
                    return true;
                }
            }

            implementation = null;
            instanceType = InstanceType.NewInstance;
            return false;
        }

        private static object Create(Type implementation)
        {
            foreach (var constructor in implementation.GetConstructors().OrderByDescending(x => x.GetParameters().Length))
            {
                var arguments = constructor.GetParameters().Select(x => Get(x.ParameterType)).ToArray();
                if (arguments.All(x => x != null))
                {
                    return constructor.Invoke(arguments);
                }
            }
            return null;
        }

        internal static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(x => x != null);
            }
        }
    }
}
