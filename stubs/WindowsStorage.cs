// Stand-in for the UWP settings API (Windows.Storage) that these machines lack: an in-memory
// store with the members ClientConfigureUWP calls. Nothing is kept across runs.
using System.Collections.Generic;

namespace Windows.Storage
{
    public enum ApplicationDataCreateDisposition
    {
        Always,
        Existing
    }

    public class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();
    }

    public class ApplicationDataContainer
    {
        private readonly Dictionary<string, ApplicationDataContainer> _containers = new Dictionary<string, ApplicationDataContainer>();

        public IDictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public IReadOnlyDictionary<string, ApplicationDataContainer> Containers
        {
            get { return _containers; }
        }

        /// <summary>
        /// Opens the named child container; Always creates it when missing, Existing then throws.
        /// </summary>
        public ApplicationDataContainer CreateContainer(string name, ApplicationDataCreateDisposition disposition)
        {
            ApplicationDataContainer container;
            if (!_containers.TryGetValue(name, out container))
            {
                if (disposition == ApplicationDataCreateDisposition.Existing)
                {
                    throw new KeyNotFoundException(name);
                }
                container = new ApplicationDataContainer();
                _containers.Add(name, container);
            }
            return container;
        }

        public void DeleteContainer(string name)
        {
            _containers.Remove(name);
        }
    }
}
