/*
 * Finds a component's resource set for a culture by reading a manifest resource scoped to the
 * context type's namespace. It searches the main assembly first, then an assembly loaded from
 * bytes embedded in the executing assembly. Found sets are cached in the inherited ResourceSets
 * table through AddResourceSet, which keeps whichever set reached the table first. The neutral
 * resources culture is treated as the invariant culture, so its resources come from the unsuffixed
 * file.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Collections;

namespace IonConfigTool
{
    public class SingleAssemblyComponentResourceManager : ComponentResourceManager
    {
        /// <summary>
        /// Type whose namespace scopes the manifest resource names looked up in both assemblies.
        /// </summary>
        private Type m_ContextTypeInfo;
        /// <summary>
        /// Read from MainAssembly on the first cache miss and reused afterwards.
        /// </summary>
        private CultureInfo m_NeutralResourcesCulture;

        public SingleAssemblyComponentResourceManager(Type t) : base(t)
        {
            m_ContextTypeInfo = t;
        }

        protected override System.Resources.ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
        {
            // Lookup uses the requested culture, but a neutral-culture set is stored under the
            // invariant key, so such requests miss here and are resolved again, with
            // AddResourceSet handing back the stored set.
            ResourceSet set = (ResourceSet)this.ResourceSets[culture];
            if (set == null)
            {
                Stream stream = null;
                string resourceFileName = null;

                if (m_NeutralResourcesCulture == null)
                {
                    m_NeutralResourcesCulture = System.Resources.ResourceManager.GetNeutralResourcesLanguage(this.MainAssembly);
                }

                // For example, with neutral language en-US, a request for en-US becomes invariant,
                // so GetResourceFileName yields the base name without a culture suffix.
                if (m_NeutralResourcesCulture.Equals(culture))
                {
                    culture = CultureInfo.InvariantCulture;
                }

                resourceFileName = GetResourceFileName(culture);

                stream = MainAssembly.GetManifestResourceStream(m_ContextTypeInfo, resourceFileName);
                if (stream != null)
                {
                    set = new ResourceSet(stream);
                    AddResourceSet(this.ResourceSets, culture, ref set);
                }
                else
                {
                    using (Stream embededResources = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("IonConfigTool.Binaries.IonConfigTool.resources.dll"))
                    {
                        if (embededResources != null)
                        {
                            byte[] resourcesAssembly = new byte[embededResources.Length];
                            embededResources.Read(resourcesAssembly, 0, resourcesAssembly.Length);
                            // The embedded bytes are loaded as a new assembly each time this
                            // branch runs.
                            System.Reflection.Assembly resources = System.Reflection.Assembly.Load(resourcesAssembly);

                            stream = resources.GetManifestResourceStream(m_ContextTypeInfo, resourceFileName);
                            if (stream != null)
                            {
                                set = new ResourceSet(stream);
                                AddResourceSet(this.ResourceSets, culture, ref set);
                            }
                        }
                    }
                }
            }
            // When neither assembly holds the resource file for this culture, the parent cultures
            // are tried, down to the invariant one; null when none of them has a file.
            if (set == null && tryParents && !culture.Equals(CultureInfo.InvariantCulture))
                return InternalGetResourceSet(culture.Parent, createIfNotExists, tryParents);
            return set;
        }

        private static void AddResourceSet(Hashtable localResourceSets, CultureInfo culture, ref ResourceSet rs)
        {
            ResourceSet set;
            // Locked because another thread may have stored a set for this culture since the check
            // in InternalGetResourceSet.
            lock (localResourceSets)
            {
                set = (ResourceSet)localResourceSets[culture];
                if (set != null)
                {
                    if (!object.Equals(set, rs))
                    {
                        // The duplicate is disposed and the caller's reference is redirected to
                        // the stored set, so every caller shares one instance.
                        rs.Dispose();
                        rs = set;
                    }
                }
                else
                {
                    localResourceSets.Add(culture, rs);
                }
            }
        }
    }
}
