using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace RenleNo.Utils.UI
{
    /// <summary>
    /// Looks resources up in the given assembly only, with no satellite assembly search.
    /// </summary>
    public class SingleAssemblyResourceManager : ResourceManager
    {
        public SingleAssemblyResourceManager(string baseName, Assembly assembly) : base(baseName, assembly)
        {
        }

        protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
        {
            return base.InternalGetResourceSet(CultureInfo.InvariantCulture, createIfNotExists, false);
        }
    }

    /// <summary>
    /// The designer's resource manager, limited like SingleAssemblyResourceManager to the type's
    /// own assembly.
    /// </summary>
    public class SingleAssemblyComponentResourceManager : ComponentResourceManager
    {
        public SingleAssemblyComponentResourceManager(Type type) : base(type)
        {
        }

        protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
        {
            return base.InternalGetResourceSet(CultureInfo.InvariantCulture, createIfNotExists, false);
        }
    }
}
