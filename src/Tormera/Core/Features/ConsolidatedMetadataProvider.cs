using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Tormera.Common.Metadata;

namespace Tormera.Core.Features
{
    /// <summary>
    /// Applies, in turn, each metadata provider found in the loaded assemblies (ordered by type
    /// name), other than itself and the default provider. A provider needs a public parameterless
    /// constructor; one that cannot be created makes this constructor throw.
    /// </summary>
    public class ConsolidatedMetadataProvider : IMetadataProvider
    {
        private readonly List<IMetadataProvider> _providers;

        public ConsolidatedMetadataProvider()
        {
            _providers = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .Where(t => typeof(IMetadataProvider).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract
                            && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null
                            && t != typeof(ConsolidatedMetadataProvider) && t != typeof(DefaultMetadataProvider))
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .Select(t => (IMetadataProvider) Activator.CreateInstance(t))
                .ToList();
        }

        public JObject GetUpdatedMetadata(JObject metadata)
        {
            return _providers.Aggregate(metadata, (current, provider) => provider.GetUpdatedMetadata(current));
        }

        /// <summary>
        /// The types of an assembly that load; one that cannot load all its types gives the rest.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
