using System;
using System.Reflection;

namespace GalvoMex
{
    /// <summary>
    /// A thread-safe singleton pattern implementation. Use as base class.
    /// </summary>
    /// <typeparam name="T">Singleton base</typeparam>
    public abstract class Singleton<T>
        where T : class
    {
        /// <summary>
        /// Object factory used when the instance is reset.
        /// It creates the instance through its parameterless constructor, which may be non-public.
        /// </summary>
        private static Func<T> m_ObjectFactory = null;

        /// <summary>
        /// Protected constructor to enforce singleton pattern.
        /// </summary>
        protected Singleton()
        {
        }

        /// <summary>
        /// Accessor to single instance. If the singleton instance has not been created it will be created, otherwise the previous instance will be returned.
        /// </summary>
        public static T Instance
        {
            get
            {
                // The first read runs ObjectFactory once under Lazy's default thread-safe mode;
                // concurrent readers wait for that single instance.
                return _lazy.Value;
            }
        }

        /// <summary>
        /// Reset the instance. The next access to Instance creates a new one.
        /// </summary>
        public static void Reset()
        {
            if (m_ObjectFactory == null)
            {
                m_ObjectFactory = CreateNonPublicInstance;
            }

            // Each reset builds a fresh Lazy, so the next Instance read constructs a new object;
            // callers still holding the old instance keep it. Swapping the field is not
            // synchronised with concurrent readers.
            _lazy = new Lazy<T>(m_ObjectFactory);
        }

        /// <summary>
        /// Creates the instance through its non-public parameterless constructor.
        /// </summary>
        /// <returns>The new instance</returns>
        private static T ObjectFactory()
        {
            try
            {
                Type t = typeof(T);
                // Only non-public instance constructors taking no arguments are found, so a type
                // with just a public parameterless constructor fails here.
                ConstructorInfo ci = t.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic,
                                                      null,
                                                      new Type[0],
                                                      null);
                if (ci == null) throw new InvalidOperationException(string.Format("No default constructor found for type {0}, please define a private default constructor.", t));

                return (T)ci.Invoke(null);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                // Rethrow after logging keeps the original stack; Lazy caches this exception, so
                // every later Instance read throws it until Reset.
                throw;
            }
        }

        /// <summary>
        /// Creates the instance through its parameterless constructor, public or not.
        /// </summary>
        /// <returns>The new instance</returns>
        private static T CreateNonPublicInstance()
        {
            // The true flag lets Activator use a non-public parameterless constructor, so reset
            // works for both private and public constructors.
            return (T)Activator.CreateInstance(typeof(T), true);
        }

        /// <summary>
        /// The singleton instance
        /// </summary>
        private static Lazy<T> _lazy = new Lazy<T>(() => ObjectFactory());
    }
}
