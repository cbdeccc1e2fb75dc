// Stand-in for AutomationMachine.Data.DataReader and Environment (the maker's AM library): the AM
// environment read from the cache file "{cachePath}\{environmentId}.xml", with the directory's
// groups for the PowerShell stand-in.
namespace AutomationMachine.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    public class DataReader
    {
        /// <summary>
        /// Reads the file at once; throws when it is missing or malformed.
        /// </summary>
        public DataReader(string cachePath, Guid environmentId)
        {
            // The callers build the path with backslashes, as on Windows.
            string directory = cachePath.Replace('\\', Path.DirectorySeparatorChar);
            using (Stream stream = File.OpenRead(Path.Combine(directory, environmentId + ".xml")))
            {
                Environment = new Environment(XDocument.Load(stream).Root, directory);
            }
        }

        public Environment Environment { get; }
    }

    public class Environment
    {
        private readonly List<Variable> _variables;

        internal Environment(XElement root, string directory)
        {
            foreach (XElement map in root.Elements("EventMap"))
            {
                var eventMap = new EventMap { Id = IdOf(map, "Id"), Name = Text(map, "Name") };
                foreach (XElement element in map.Elements("Event"))
                {
                    var amEvent = new Event();
                    amEvent.Plugins.AddRange(element.Elements("Plugin").Select(p => IdOf(p, "Id")));
                    eventMap.Events[IdOf(element, "Id")] = amEvent;
                }

                EventMap.Add(eventMap);
            }

            Collections = root.Elements("Collection")
                .Select(e => new Collection { Id = IdOf(e, "Id"), Name = Text(e, "Name"), EventMapId = IdOf(e, "EventMapId") })
                .ToList();
            Packages = root.Elements("Package").Select(e => new Package
            {
                Id = IdOf(e, "Id"),
                Name = Text(e, "Name"),
                Description = Text(e, "Description"),
                PackageCategory = Text(e, "Category").Length > 0 ? new PackageCategory { Name = Text(e, "Category") } : null,
                IconPath = Text(e, "Icon").Length > 0 ? Path.Combine(directory, Text(e, "Icon")) : null,
            }).ToList();
            foreach (XElement element in root.Elements("Layer"))
            {
                var layer = new UserTargetedLayer
                {
                    Name = Text(element, "Name"),
                    SecurityGroup = Text(element, "SecurityGroup"),
                    AutoAddPrefix = Text(element, "AutoAddPrefix").Equals("true", StringComparison.OrdinalIgnoreCase),
                };
                layer.Packages.AddRange(element.Elements("PackageRef").SelectMany(r => Packages.Where(p => p.Id == IdOf(r, "Id"))));
                UserTargetedLayers.Add(layer);
            }

            _variables = root.Elements("Variable").Select(e => new Variable
            {
                Id = IdOf(e, "Id"),
                ParentId = IdOf(e, "ParentId"),
                Value = Text(e, "Type") == "Boolean" ? (object)Text(e, "Value").Equals("true", StringComparison.OrdinalIgnoreCase) : Text(e, "Value"),
                Collection = IdOf(e, "Collection"),
                Package = IdOf(e, "Package"),
            }).ToList();
            foreach (XElement group in root.Elements("Group"))
            {
                Groups[Text(group, "Name")] = group.Elements("Member").Select(m => Text(m, "Name")).ToList();
            }
        }

        public List<EventMap> EventMap { get; } = new List<EventMap>();

        public List<Collection> Collections { get; }

        public List<Package> Packages { get; }

        public List<UserTargetedLayer> UserTargetedLayers { get; } = new List<UserTargetedLayer>();

        /// <summary>
        /// The directory's groups by name, with their members' user names.
        /// </summary>
        internal Dictionary<string, List<string>> Groups { get; } = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Expands %name% from the process environment; the flag is not used by the stand-in.
        /// </summary>
        public static string ExpandEnvironmentVariables(string text, bool flag)
        {
            return text == null ? null : System.Environment.ExpandEnvironmentVariables(text);
        }

        /// <summary>
        /// The variable scoped to the package, else the one with no scope, else null.
        /// </summary>
        public IVariable GetVariable(Guid id, Guid parentId, Package package)
        {
            return GetVariable(id, parentId, v => package != null && v.Package == package.Id);
        }

        /// <summary>
        /// The variable scoped to the collection, else the one with no scope, else null.
        /// </summary>
        public IVariable GetVariable(Guid id, Guid parentId, Collection collection)
        {
            return GetVariable(id, parentId, v => collection != null && v.Collection == collection.Id && v.Package == Guid.Empty);
        }

        /// <summary>
        /// The variables that apply to the collection and (unless its id is empty) the package,
        /// most specific first: package-scoped, then collection-scoped, then unscoped. The other
        /// ids are not used by the stand-in.
        /// </summary>
        public IEnumerable<IVariable> GetVariables(Guid collectionId, Guid unused1, Guid packageId, Guid unused2, Guid unused3)
        {
            return _variables
                .Where(v => (v.Package == Guid.Empty || (packageId != Guid.Empty && v.Package == packageId))
                    && (v.Collection == Guid.Empty || v.Collection == collectionId))
                .OrderBy(v => v.Package != Guid.Empty ? 0 : v.Collection != Guid.Empty ? 1 : 2)
                .ToList<IVariable>();
        }

        private IVariable GetVariable(Guid id, Guid parentId, Func<Variable, bool> isScoped)
        {
            List<Variable> matching = _variables.Where(v => v.Id == id && v.ParentId == parentId).ToList();
            return matching.FirstOrDefault(isScoped) ?? matching.FirstOrDefault(v => v.Package == Guid.Empty && v.Collection == Guid.Empty);
        }

        private static string Text(XElement element, string name)
        {
            return (string)element.Attribute(name) ?? string.Empty;
        }

        private static Guid IdOf(XElement element, string name)
        {
            return Text(element, name).Length > 0 ? Guid.Parse(Text(element, name)) : Guid.Empty;
        }
    }
}
