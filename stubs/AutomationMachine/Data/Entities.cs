// Stand-in for the entity types of AutomationMachine.Data (the maker's AM library): event maps,
// collections, packages, user-targeted layers and variables, as read from the cache file.
namespace AutomationMachine.Data
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;

    public class EventMap
    {
        public Guid Id { get; internal set; }

        public string Name { get; internal set; }

        public Dictionary<Guid, Event> Events { get; } = new Dictionary<Guid, Event>();
    }

    public class Event
    {
        /// <summary>
        /// In the order the event runs them.
        /// </summary>
        public List<Guid> Plugins { get; } = new List<Guid>();
    }

    public class Collection
    {
        public Guid Id { get; internal set; }

        public string Name { get; internal set; }

        public Guid EventMapId { get; internal set; }
    }

    public class PackageCategory
    {
        public string Name { get; internal set; }
    }

    public class Package
    {
        public Guid Id { get; internal set; }

        public string Name { get; internal set; }

        public string Description { get; internal set; }

        /// <summary>
        /// Null when the package has no category.
        /// </summary>
        public PackageCategory PackageCategory { get; internal set; }

        internal string IconPath { get; set; }

        /// <summary>
        /// A new image from the icon file (.ico or .png) beside the cache file, else null.
        /// </summary>
        public Image GetIcon()
        {
            try
            {
                // Read into memory: the file is not held (the service replaces the cache). The
                // image keeps using the stream, so it is left open.
                return IconPath == null ? null : Image.FromStream(new MemoryStream(File.ReadAllBytes(IconPath)));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class UserTargetedLayer
    {
        public string Name { get; internal set; }

        public string SecurityGroup { get; internal set; }

        public bool AutoAddPrefix { get; internal set; }

        public List<Package> Packages { get; } = new List<Package>();
    }

    public interface IVariable
    {
        Guid Id { get; }

        Guid ParentId { get; }

        /// <summary>
        /// A bool for Boolean variables, a string for String ones.
        /// </summary>
        object Value { get; }
    }

    /// <summary>
    /// Collection and Package: the ids the variable is scoped to, or Guid.Empty.
    /// </summary>
    internal class Variable : IVariable
    {
        public Guid Id { get; set; }

        public Guid ParentId { get; set; }

        public object Value { get; set; }

        public Guid Collection { get; set; }

        public Guid Package { get; set; }
    }
}
