using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security;

namespace GalvoMex {
    public static class EntryAssemblyInfo {
        private static AssemblyInfo _instance = new AssemblyInfo(Assembly.GetEntryAssembly());

        public static AssemblyInfo Instance => _instance;
    }
}
