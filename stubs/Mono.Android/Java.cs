// Stand-in for the Java.* bindings of Mono.Android: Java.Lang.Object with its Class, Java reflection
// over the stand-in's own Java-named methods, and Java.Util.Locale taken from the process's culture.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
    public class Object
    {
        public Class Class => new Class(GetType());
    }

    public sealed class Class : Object
    {
        readonly Type type;

        internal Class(Type type) { this.type = type; }

        /// <summary>Finds a public or hidden method by its Java name, as java.lang.Class.getMethod does.</summary>
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            var count = parameterTypes?.Length ?? 0;
            var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == count);
            if (method == null)
                throw new NoSuchMethodException(type.Name + "." + name);
            return new Reflect.Method(method);
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }

    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message) { }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        readonly MethodInfo method;

        internal Method(MethodInfo method) { this.method = method; }

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
            => method.Invoke(obj, args) as Java.Lang.Object;
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        readonly string language, country;

        Locale(string language, string country) { this.language = language; this.country = country; }

        /// <summary>The phone's language setting; a system without one runs as en_US, Android's default.</summary>
        public static Locale Default
        {
            get
            {
                var culture = CultureInfo.CurrentCulture;
                if (string.IsNullOrEmpty(culture.Name))
                    return new Locale("en", "US");
                var country = culture.IsNeutralCulture ? "" : new RegionInfo(culture.Name).TwoLetterISORegionName;
                return new Locale(culture.TwoLetterISOLanguageName, country);
            }
        }

        public string Country => country;

        public override string ToString() => country.Length == 0 ? language : language + "_" + country;
    }
}
