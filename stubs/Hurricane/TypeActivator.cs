// Stand-in for the uneX.Hurricane framework: creates an instance of each class of a type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace uneX.Hurricane.InterOp.Reflection
{
    public class TypeActivator<T> : IDisposable
    {
        public List<T> LoadedTypeInstances { get; } = new List<T>();

        public void Start()
        {
            var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(IoC.GetLoadableTypes)
                .Where(x => x.IsClass && x.IsPublic && !x.IsAbstract && !x.IsGenericTypeDefinition &&
                            typeof(T).IsAssignableFrom(x) && x.GetConstructor(Type.EmptyTypes) != null);
            LoadedTypeInstances.AddRange(types.Select(x => (T)Activator.CreateInstance(x)));
        }

        public void Dispose()
        {
            LoadedTypeInstances.Clear();
        }
    }
}
