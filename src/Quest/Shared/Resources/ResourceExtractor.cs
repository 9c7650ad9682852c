/*
 * Reads objects and strings by name from a compiled .resources stream embedded in an assembly. The
 * static Instance keeps one extractor per calling assembly, pointed at "<assembly
 * name>.Properties.Resources.resources"; other callers construct their own with a suffix. Every
 * lookup goes through Init, which opens the manifest stream on first use and then reuses the same
 * ResourceSet, so a missing stream makes lookups return null instead of throwing.
 */
namespace Quest.Shared.Resources
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Resources.Extensions;

    public sealed class ResourceExtractor
    {
        private readonly Assembly m_assembly;
        private readonly string m_resourcePath;

        private ResourceSet m_resSet;
        private static readonly Dictionary<Assembly, ResourceExtractor> ms_DictInstance = new Dictionary<Assembly, ResourceExtractor>();

        public static ResourceExtractor Instance
        {
            get
            {
                // GetCallingAssembly resolves to the assembly of the code reading Instance, so
                // each assembly gets and caches an extractor for its own resources and later calls
                // share one loaded ResourceSet.
                Assembly assembly = Assembly.GetCallingAssembly();
                ResourceExtractor extractor;
                if (!ms_DictInstance.TryGetValue(assembly, out extractor))
                {
                    extractor = new ResourceExtractor(assembly, ".Properties.Resources.resources");
                    ms_DictInstance.Add(assembly, extractor);
                }

                return extractor;
            }
        }

        /// <summary>
        /// The calling assembly is captured here, so new ResourceExtractor(".Res.resources") reads
        /// the caller's own embedded resources.
        /// </summary>
        public ResourceExtractor(string resourcePath)
            : this(Assembly.GetCallingAssembly(), resourcePath)
        {
        }

        public ResourceExtractor(Assembly assembly, string resourcePath)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            if (string.IsNullOrEmpty(resourcePath))
            {
                throw new ArgumentException("Wrong value", "resourcePath");
            }

            m_assembly = assembly;
            // The path is a suffix: assembly "App" with ".Properties.Resources.resources" gives
            // "App.Properties.Resources.resources".
            m_resourcePath = assembly.GetName().Name + resourcePath;
        }

        public Assembly Assembly
        {
            [DebuggerStepThrough]
            get
            {
                return m_assembly;
            }
        }

        public string ResourcePath
        {
            [DebuggerStepThrough]
            get
            {
                return m_resourcePath;
            }
        }

        [Obsolete("Use GetResource<Image> method!")]
        public Image GetImageFromResources(string resourceName)
        {
            return GetResource<Image>(resourceName);
        }

        [Obsolete("Use GetResource<Icon> method!")]
        public Icon GetIconFromResources(string resourceName)
        {
            return GetResource<Icon>(resourceName);
        }

        [Obsolete("Use GetResource<string> method!")]
        public string GetStringFromResources(string resourceName)
        {
            return GetResource<string>(resourceName);
        }

        /// <summary>
        /// Formats only when args are given, so a text with literal braces is returned unchanged by
        /// a call without args; "Saved {0}" with "a" gives "Saved a". A missing resource stays
        /// null.
        /// </summary>
        public string GetStringFromResources(string resourceName, params object[] args)
        {
            string result = GetResource<string>(resourceName);

            if (result != null && args.Length > 0)
            {
                result = string.Format(result, args);
            }

            return result;
        }

        public object GetResource(string resourceName)
        {
            if (Init())
            {
                return m_resSet.GetObject(resourceName);
            }

            return null;
        }

        /// <summary>
        /// The as cast returns null when the stored object is not a T, so a type mismatch looks the
        /// same as a missing name.
        /// </summary>
        public T GetResource<T>(string resourceName) where T : class
        {
            if (Init())
            {
                return m_resSet.GetObject(resourceName) as T;
            }

            return default(T);
        }

        public object TryGetResource(string resourceName, out object resource)
        {
            resource = GetResource(resourceName);

            // Returns true when the resource was found, as in the usual Try pattern.
            return resource != null;
        }

        public bool TryGetResource<T>(string resourceName, out T resource) where T : class
        {
            resource = GetResource<T>(resourceName);

            // Same result as the non-generic overload: true means resource is not null.
            return resource != null;
        }

        /// <summary>
        /// Loads the resource object just to test for it, so the check costs a full lookup.
        /// </summary>
        public bool Contains(string resourceName)
        {
            object res = GetResource(resourceName);

            return res != null;
        }

        /// <summary>
        /// Opens the stream only until it succeeds: once a ResourceSet exists it is reused, while a
        /// missing stream leaves m_resSet null so the next lookup tries again.
        /// DeserializingResourceReader is used so resources written with non-string types, such as
        /// images and icons, can be read.
        /// </summary>
        private bool Init()
        {
            if (m_resSet != null)
            {
                return true;
            }

            Stream stream = Assembly.GetManifestResourceStream(ResourcePath);
            if (stream != null)
            {
                m_resSet = new ResourceSet(new DeserializingResourceReader(stream));
            }

            return m_resSet != null;
        }
    }
}
