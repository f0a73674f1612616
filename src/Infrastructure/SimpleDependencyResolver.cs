using System;
using System.Collections.Concurrent;

namespace CobraMote.Infrastructure
{
    /// <summary>
    /// Holds one instance per registered type. A later registration of the same type replaces the
    /// earlier one.
    /// </summary>
    public class SimpleDependencyResolver
    {
        private readonly ConcurrentDictionary<Type, object> mInstances = new ConcurrentDictionary<Type, object>();

        public void Register<T>(T instance)
        {
            mInstances[typeof(T)] = instance;
        }

        /// <summary>
        /// Throws InvalidOperationException for a type that was never registered.
        /// </summary>
        public T Resolve<T>()
        {
            object instance;
            if (!mInstances.TryGetValue(typeof(T), out instance))
            {
                throw new InvalidOperationException("No instance is registered for " + typeof(T).FullName);
            }

            return (T)instance;
        }
    }
}
