// Stand-in for Media Center's add-in API, which no registry serves: only the types and members
// that the add-in uses, holding the values that it reads and sets.
using System;
using System.Collections.Generic;

namespace Microsoft.MediaCenter
{
    public class MediaCenterEnvironment
    {
        public MediaExperience MediaExperience { get; } = new MediaExperience();
    }

    public class MediaExperience
    {
        public MediaTransport Transport { get; } = new MediaTransport();
    }

    public class MediaTransport
    {
        public float PlayRate { get; set; }
    }
}

namespace Microsoft.MediaCenter.UI
{
    public class ModelItem
    {
    }
}

namespace Microsoft.MediaCenter.Hosting
{
    public class AddInHost
    {
        public MediaCenterEnvironment MediaCenterEnvironment { get; } = new MediaCenterEnvironment();
    }

    public interface IAddInModule
    {
        void Initialize(Dictionary<String, object> appInfo, Dictionary<String, object> entryPointInfo);
        void Uninitialize();
    }

    public interface IAddInEntryPoint
    {
        void Launch(AddInHost host);
    }
}

namespace Microsoft.MediaCenter.Interop
{
    // Declares the namespace that the add-in names in a using; nothing of it is called.
    internal static class NamespaceMarker
    {
    }
}
