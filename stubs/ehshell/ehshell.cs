// Stand-in for Media Center's host process, ehshell: it creates the add-in class named on its
// command line, as Media Center does from an add-in's registration, and launches it while
// something is playing.
using System;
using System.Collections.Generic;

namespace Microsoft.MediaCenter.Hosting
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            AddInHost host = new AddInHost();
            host.MediaCenterEnvironment.MediaExperience.Transport.PlayRate = 1f;

            object addIn = Activator.CreateInstance(Type.GetType(args[0], true));
            ((IAddInModule)addIn).Initialize(new Dictionary<String, object>(), new Dictionary<String, object>());
            ((IAddInEntryPoint)addIn).Launch(host);
            ((IAddInModule)addIn).Uninitialize();

            Console.WriteLine("PlayRate " + host.MediaCenterEnvironment.MediaExperience.Transport.PlayRate);
        }
    }
}
