/*
 * Builds, once per ConstructType, a registry of versioned contract types and one Serializer per
 * contract version, by scanning the exported types of the given assemblies. RegisterTypes first
 * maps each contract interface to the concrete ConstructClass type chosen for this ConstructType.
 * It then groups contracts by their declared Version. Next it works out, for every version, which
 * version of each other contract name is visible there. GetSerializer hands out the per-version
 * Serializer, and Init must run for a ConstructType before its Helpers entry can be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Remoting
{
    /// <summary>
    /// Class attribute naming a surrogate type; RegisterTypes collects every class carrying it and
    /// passes the list to each per-version Serializer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HasSurrogateType : Attribute
    {
        public Type SurrogateType { get; set; }
        public HasSurrogateType(Type surrogateType)
        {
            SurrogateType = surrogateType;
        }
    }

    /// <summary>
    /// Marks a concrete class as the implementation to use for the contract interfaces it
    /// implements, either for one ConstructType or for All.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConstructClass : Attribute
    {
        public ConstructType ConstructType;

        public ConstructClass(ConstructType type)
        {
            ConstructType = type;
        }
    }

    /// <summary>
    /// Marks an interface or enum as a versioned contract; Version and the simple type name form
    /// the registry key, e.g. Version 2 on IFoo gives "2_IFoo".
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Interface)]
    public class Contract : Attribute
    {
        public int Version;

        public Contract(int version)
        {
            Version = version;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class BeforeSerialize : Attribute
    {
        public BeforeSerialize()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class AfterDeserialize : Attribute
    {
        public AfterDeserialize()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class Member : Attribute
    {
        public int MemberID;

        public Member(int ID)
        {
            MemberID = ID;
        }
    }

    /// <summary>
    /// Per contract version: the types visible at that version, which are its own contracts plus
    /// ones carried in from other versions, and the Serializer built from them.
    /// </summary>
    public class VersionInfo
    {
        public int Version;
        public List<Type> Types = new List<Type>();
        public Serializer Serializer;
    }

    /// <summary>
    /// Pairs a contract type with its version; RegisterTypes keeps one per simple name, holding the
    /// highest version seen for that name.
    /// </summary>
    class InterfaceVersion
    {
        public Type Type;
        public int Version;

        public InterfaceVersion(Type type, int version)
        {
            Type = type;
            Version = version;
        }
    }

    public class ContractHelper
    {
        /// <summary>
        /// One helper per ConstructType, filled only by Init; BasicTcpClient reads the Client entry
        /// in its constructor, so Init must run first or that lookup throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<ConstructType, ContractHelper> Helpers = new Dictionary<ConstructType, ContractHelper>();


        /// <summary>
        /// Key "version_Name" to contract type; during scanning the first type with a key wins,
        /// while ForceAddType overwrites.
        /// </summary>
        Dictionary<string, Type> _registerdTypes;
        /// <summary>
        /// Holds only the versions that some Contract attribute declared; GetSerializer relies on
        /// this to reject unknown versions.
        /// </summary>
        Dictionary<int, VersionInfo> _versions;
        /// <summary>
        /// Contract interface to the concrete ConstructClass type chosen for it.
        /// </summary>
        Dictionary<Type, Type> _subTypes;
        Assembly[] _scanAssemblies;
        Type[] TryGetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch { return new Type[0]; }
        }

        /// <summary>
        /// A repeat call for an already-initialised ConstructType is ignored, including any new
        /// assemblies it passes.
        /// </summary>
        public static void Init(ConstructType constructType, params Assembly[] scanAssemblies)
        {
            if (!Helpers.ContainsKey(constructType))
            {
                var helper = new ContractHelper(constructType, scanAssemblies);
                Helpers.Add(constructType, helper);
            }
            return;
        }

        private ContractHelper(ConstructType constructType, Assembly[] scanAssemblies)
        {
            _scanAssemblies = scanAssemblies;
            RegisterTypes(constructType);
        }

        /// <summary>
        /// Rebuilds all three maps from scratch. The versionCache is local and maps each simple
        /// contract name to its highest-version type.
        /// </summary>
        void RegisterTypes(ConstructType constructType)
        {
            _subTypes = new Dictionary<Type, Type>();
            _versions = new Dictionary<int, VersionInfo>();
            _registerdTypes = new Dictionary<string, Type>();
            var versionCache = new Dictionary<string, InterfaceVersion>();
            List<Assembly> actualAssemblies = new List<Assembly>();
            var allTypes = new List<Type>();
            foreach (Assembly scanAssembly in _scanAssemblies)
            {
                try
                {
                    var peekAt = scanAssembly.GetName();
                    // Assemblies with this name are skipped, and the empty catch silently skips
                    // any assembly whose name or exported types cannot be read.
                    if (peekAt.Name == "Microsoft.GeneratedCode")
                    {
                        continue;
                    }

                    actualAssemblies.Add(scanAssembly);
                    allTypes.AddRange(scanAssembly.GetExportedTypes());
                }
                catch { }
            }
            // Contract is allowed on enums as well, so this list can hold enums too; inherit is
            // false, so only attributes declared on the type itself count.
            var markedInterfaces = allTypes.Where(t => t.GetTypeInfo().IsDefined(typeof(Contract), false)).ToList();
            var markedConcreteTypes = allTypes.Where(t => t.GetTypeInfo().IsDefined(typeof(ConstructClass), false)).ToList();
            var surrogateTypes = allTypes.Where(t => t.GetTypeInfo().IsDefined(typeof(HasSurrogateType), false)).ToList();
            foreach (Type markedConcreteType in markedConcreteTypes)
            {
                var cc = markedConcreteType.GetTypeInfo().GetCustomAttribute<ConstructClass>();
                // A class marked for a different ConstructType is ignored; All matches every
                // ConstructType.
                if (cc.ConstructType != constructType && cc.ConstructType != ConstructType.All)
                {
                    continue;
                }

                foreach (Type @interface in markedInterfaces)
                {
                    // An exact ConstructType match overrides any earlier pick, but an All match
                    // only fills an empty slot. Example: A [All] and B [Client] both implement
                    // IFoo; under Init(Client), B wins in either scan order. Between two exact
                    // matches, the last one scanned wins.
                    if (@interface.IsAssignableFrom(markedConcreteType) && (!_subTypes.ContainsKey(@interface) || cc.ConstructType == constructType))
                    {
                        _subTypes[@interface] = markedConcreteType;
                    }
                }
            }

            foreach (Type markedInterface in markedInterfaces)
            {
                var versionAttribute = markedInterface.GetTypeInfo().GetCustomAttribute<Contract>();
                if (versionAttribute != null)
                {
                    // Names are simple names without namespace, so same-named contracts in
                    // different namespaces share one key and one versionCache entry.
                    string key = versionAttribute.Version + "_" + markedInterface.Name;
                    if (!_registerdTypes.ContainsKey(key))
                    {
                        _registerdTypes.Add(key, markedInterface);
                    }

                    VersionInfo vi = null;
                    if (!_versions.TryGetValue(versionAttribute.Version, out vi))
                    {
                        vi = new VersionInfo();
                        vi.Version = versionAttribute.Version;
                        _versions.Add(versionAttribute.Version, vi);
                    }
                    vi.Types.Add(markedInterface);

                    // Keeps the highest version per name; with an equal version, the first one
                    // seen stays.
                    if (versionCache.ContainsKey(markedInterface.Name))
                    {
                        if (versionCache[markedInterface.Name].Version < versionAttribute.Version)
                        {
                            versionCache[markedInterface.Name] = new InterfaceVersion(markedInterface, versionAttribute.Version);
                        }
                    }
                    else
                    {
                        versionCache.Add(markedInterface.Name, new InterfaceVersion(markedInterface, versionAttribute.Version));
                    }
                }
            }

            // Worked example: IFoo is declared at v1 and v3, IBar at v2. Then v1 holds IFoo(v1).
            // v2 holds IBar(v2) plus IFoo(v1), found by FindLowerVersion. v3 holds IFoo(v3) plus
            // IBar(v2), carried forward because 2 < 3.
            foreach (KeyValuePair<int, VersionInfo> versionInfo in _versions)
            {
                var vi = versionInfo.Value;
                foreach (KeyValuePair<string, InterfaceVersion> kv in versionCache)
                {
                    var iv = kv.Value;
                    // A contract whose newest version is older than this one is carried forward
                    // unchanged into this version.
                    if (iv.Version < vi.Version)
                    {
                        vi.Types.Add(iv.Type);
                    }
                    else if (iv.Version > vi.Version && !_registerdTypes.ContainsKey(vi.Version + "_" + kv.Key))
                    {
                        // A newer contract with no entry at exactly this version falls back to its
                        // closest older registration; if none exists, the contract is absent from
                        // this version.
                        Type lower = FindLowerVersion(kv.Key, vi.Version);
                        if (lower != null)
                        {
                            vi.Types.Add(lower);
                        }
                    }
                }

                // Built after vi.Types is complete; every version shares the same _subTypes,
                // _registerdTypes and surrogate list.
                vi.Serializer = new Serializer(vi, _subTypes, _registerdTypes, surrogateTypes);
            }
        }

        /// <summary>
        /// Returns the type registered for name at the largest version strictly below version, or
        /// null. With 1_IFoo and 3_IFoo registered, version 4 gives the v3 type and version 1 gives
        /// null.
        /// </summary>
        private Type FindLowerVersion(string name, int version)
        {
            Type found = null;
            int foundVersion = int.MinValue;
            foreach (int v in _versions.Keys)
            {
                Type t;
                if (v < version && v > foundVersion && _registerdTypes.TryGetValue(v + "_" + name, out t))
                {
                    found = t;
                    foundVersion = v;
                }
            }
            return found;
        }

        /// <summary>
        /// Throws for any version not declared during scanning, e.g. with versions {1, 3}, asking
        /// for 2 throws.
        /// </summary>
        public Serializer GetSerializer(int version)
        {
            VersionInfo vi = null;
            if (!_versions.TryGetValue(version, out vi))
            {
                // Only when no contracts were found at all: it builds a new Serializer on each
                // call, with no subtype or surrogate info and nothing cached.
                if (_versions.Count == 0)
                {
                    vi = new VersionInfo();
                    vi.Version = version;
                    vi.Serializer = new Serializer(vi, null, _registerdTypes, null);
                }
                else
                {
                    throw new Exception("Serializer not found for API Version: " + version);
                }
            }
            return vi.Serializer;
        }

        /// <summary>
        /// Types without a Contract attribute are ignored. It changes only the key map, not any
        /// VersionInfo.Types list.
        /// </summary>
        public void ForceAddType(Type type)
        {
            var contractInfo = type.GetTypeInfo().GetCustomAttribute<Contract>();
            if (contractInfo != null)
            {
                string key = contractInfo.Version + "_" + type.Name;
                if (!_registerdTypes.ContainsKey(key))
                {
                    _registerdTypes.Add(key, type);
                }
                else
                {
                    //swap out the item in that version, best is to make sure that cannot happen
                    _registerdTypes[key] = type;
                }
            }
        }
    }
}
