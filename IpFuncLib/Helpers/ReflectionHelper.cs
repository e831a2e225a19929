using System.Reflection;

namespace IpFuncLib.Helpers
{
    /// <summary>
    /// Reads and writes properties that a type does not make public.
    /// </summary>
    public static class ReflectionHelper
    {
        private const BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// The value of the instance property <paramref name="name"/> of <typeparamref name="T"/>
        /// (public or not) on the object.
        /// </summary>
        public static object PropertyGetValue<T>(object obj, string name)
        {
            return typeof(T).GetProperty(name, InstanceFlags).GetValue(obj);
        }

        /// <summary>
        /// Sets the instance property <paramref name="name"/> of <typeparamref name="T"/>
        /// (public or not, its setter too) on the object.
        /// </summary>
        public static void PropertySetValue<T>(object obj, string name, object value)
        {
            typeof(T).GetProperty(name, InstanceFlags).SetValue(obj, value);
        }
    }
}
