// Stand-in for the Android host: the Java objects that the app's Android types rest on.
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Class Class => Class.FromType(GetType());

        public void Dispose()
        {
        }
    }

    public sealed class Class : Object
    {
        private readonly Type type;

        private Class(Type type)
        {
            this.type = type;
        }

        public static Class FromType(Type type) => new Class(type);

        /// <summary>
        /// Java method names start in lower case, and the .NET methods bound to them in upper case.
        /// </summary>
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            MethodInfo method = type.GetMethod(char.ToUpperInvariant(name[0]) + name.Substring(1), parameterTypes.Select(c => c.type).ToArray());

            if (method == null)
            {
                throw new MissingMethodException(type.Name, name);
            }

            return new Reflect.Method(method);
        }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Object
    {
        private readonly MethodInfo method;

        internal Method(MethodInfo method)
        {
            this.method = method;
        }

        public Object Invoke(Object obj, params Object[] args) => (Object)method.Invoke(obj, args);
    }
}

namespace Java.Util
{
    /// <summary>
    /// The app imports this namespace without using any of its types.
    /// </summary>
    internal static class Namespace
    {
    }
}
