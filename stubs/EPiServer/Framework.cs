/*
 * Stand-in for EPiServer CMS (the host program that loads this add-on), not the real product: the
 * service locator that the start fills, a console logger, the dynamic data store kept in memory,
 * and the shell's gadget registration types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.Data;

namespace EPiServer.ServiceLocation
{
    public class ServiceLocator
    {
        private readonly object[] _services;

        public ServiceLocator(params object[] services)
        {
            _services = services;
        }

        /// <summary>Filled by the site's start with the services it hosts.</summary>
        public static ServiceLocator Current { get; set; }

        public T GetInstance<T>() => _services.OfType<T>().First();
    }
}

namespace EPiServer.Logging
{
    public interface ILogger
    {
        void Information(string message);

        void Error(string message);

        void Error(string message, Exception exception);
    }

    public static class LogManager
    {
        public static ILogger GetLogger() => new ConsoleLogger();

        private class ConsoleLogger : ILogger
        {
            public void Information(string message) => Console.WriteLine($"INFO  {message}");

            public void Error(string message) => Console.WriteLine($"ERROR {message}");

            public void Error(string message, Exception exception) => Console.WriteLine($"ERROR {message} {exception.Message}");
        }
    }
}

namespace EPiServer.Data
{
    public class Identity
    {
        public Guid ExternalId { get; } = Guid.NewGuid();
    }
}

namespace EPiServer.Data.Dynamic
{
    [AttributeUsage(AttributeTargets.Class)]
    public class EPiServerDataStoreAttribute : Attribute
    {
        public bool AutomaticallyCreateStore { get; set; }

        public bool AutomaticallyRemapStore { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EPiServerDataIndexAttribute : Attribute
    {
    }

    public class DynamicDataStoreFactory
    {
        private readonly Dictionary<Type, DynamicDataStore> _stores = new Dictionary<Type, DynamicDataStore>();

        public static DynamicDataStoreFactory Instance { get; } = new DynamicDataStoreFactory();

        /// <summary>Gives the type's store, made here when its EPiServerDataStore attribute asks for that; otherwise null.</summary>
        public DynamicDataStore GetStore(Type type)
        {
            lock (_stores)
            {
                if (!_stores.TryGetValue(type, out var store) && type.GetCustomAttribute<EPiServerDataStoreAttribute>()?.AutomaticallyCreateStore == true)
                {
                    _stores[type] = store = new DynamicDataStore();
                }
                return store;
            }
        }
    }

    /// <summary>Keeps objects in memory under the Identity held in their Id property.</summary>
    public class DynamicDataStore
    {
        private readonly List<object> _items = new List<object>();

        private static Identity IdOf(object item) => (Identity)item.GetType().GetProperty("Id").GetValue(item);

        /// <summary>Gives an unset Id a new Identity, and replaces what was saved under the same Id.</summary>
        public Identity Save(object value)
        {
            var id = IdOf(value);
            if (id == null)
            {
                value.GetType().GetProperty("Id").SetValue(value, id = new Identity());
            }

            lock (_items)
            {
                _items.RemoveAll(item => IdOf(item) == id);
                _items.Add(value);
            }
            return id;
        }

        /// <summary>A copy, so that callers may delete while they go through it.</summary>
        public IEnumerable<T> Items<T>()
        {
            lock (_items)
            {
                return _items.OfType<T>().ToList();
            }
        }

        public void Delete(Identity id)
        {
            lock (_items)
            {
                _items.RemoveAll(item => IdOf(item) == id);
            }
        }
    }
}

namespace EPiServer.Shell.ViewComposition
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentAttribute : Attribute
    {
    }

    public abstract class ComponentDefinitionBase
    {
        protected ComponentDefinitionBase(string clientModule)
        {
            ClientModule = clientModule;
        }

        /// <summary>The Dojo module of the gadget's widget, which the dashboard loads.</summary>
        public string ClientModule { get; }

        public string Title { get; set; }

        public string[] Categories { get; set; }

        public string Description { get; set; }
    }
}
