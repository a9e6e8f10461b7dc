// Stand-in for the uneX.Hurricane framework: copying properties by name.
using System.Linq;

namespace uneX.Hurricane.Extensions
{
    public static class ObjectExtensions
    {
        public static void CopyPropertiesTo(this object source, object target)
        {
            foreach (var sourceProperty in source.GetType().GetProperties().Where(x => x.CanRead))
            {
                var targetProperty = target.GetType().GetProperty(sourceProperty.Name);
                if (targetProperty == null || !targetProperty.CanWrite || targetProperty.GetSetMethod() == null ||
                    !targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                {
                    continue;
                }
                targetProperty.SetValue(target, sourceProperty.GetValue(source, null), null);
            }
        }
    }
}
