// Stand-in for the phone's storage: IsolatedStorageSettings (a dictionary kept in the app's isolated store and
// loaded on first use; Save writes every value with its type) and the local database of System.Data.Linq (tables
// kept as XML in a file of the isolated store, "Data Source=isostore:/<file>"). The isolated store itself is the
// framework's own.
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (FileName)
                {
                    if (applicationSettings == null) applicationSettings = Load();
                    return applicationSettings;
                }
            }
        }

        public object this[string key]
        {
            get { lock (values) return values[key]; }
            set { lock (values) values[key] = value; }
        }

        public bool Contains(string key)
        {
            lock (values) return values.ContainsKey(key);
        }

        public void Save()
        {
            var root = new XElement("settings");
            lock (values)
            {
                foreach (var pair in values)
                {
                    var entry = new XElement("setting", new XAttribute("key", pair.Key));
                    if (pair.Value != null)
                    {
                        var type = pair.Value.GetType();
                        entry.Add(new XAttribute("type", type.AssemblyQualifiedName));
                        using (var writer = entry.CreateWriter()) new DataContractSerializer(type).WriteObject(writer, pair.Value);
                    }
                    root.Add(entry);
                }
            }
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            using (var file = store.CreateFile(FileName)) root.Save(file);
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName)) return settings;
            XElement root;
            using (var file = store.OpenFile(FileName, FileMode.Open, FileAccess.Read)) root = XElement.Load(file);
            foreach (var entry in root.Elements("setting"))
            {
                string typeName = (string)entry.Attribute("type");
                var type = typeName == null ? null : Type.GetType(typeName);
                if (typeName != null && type == null) continue;
                using (var reader = entry.Elements().FirstOrDefault()?.CreateReader())
                    settings.values[(string)entry.Attribute("key")] = type == null ? null : new DataContractSerializer(type).ReadObject(reader);
            }
            return settings;
        }
    }
}

namespace System.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute
    {
        public string DbType { get; set; }

        public bool IsDbGenerated { get; set; }

        public bool IsPrimaryKey { get; set; }
    }
}

namespace System.Data.Linq
{
    public class DataContext : IDisposable
    {
        private readonly string fileName;
        private readonly List<ITable> tables = new List<ITable>();

        /// <summary>
        /// All tables are read into memory once, here, and the file is rewritten whole only by
        /// CreateDatabase and SubmitChanges, whereas the real DataContext queries the database file
        /// each time a query runs.
        /// </summary>
        public DataContext(string fileOrConnection)
        {
            string source = fileOrConnection.Split(';')
                .Select(part => part.Split(new[] { '=' }, 2))
                .Where(kv => kv.Length == 2 && kv[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                .Select(kv => kv[1].Trim())
                .FirstOrDefault() ?? fileOrConnection;
            fileName = source.StartsWith("isostore:") ? source.Substring(9).TrimStart('/') : source;
            foreach (var field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!field.FieldType.IsGenericType || field.FieldType.GetGenericTypeDefinition() != typeof(Table<>)) continue;
                var table = (ITable)Activator.CreateInstance(field.FieldType, true);
                tables.Add(table);
                field.SetValue(this, table);
            }
            if (DatabaseExists())
            {
                XElement root;
                using (var file = Store.OpenFile(fileName, FileMode.Open, FileAccess.Read)) root = XElement.Load(file);
                foreach (var table in tables) table.Read(root.Element(table.Name));
            }
        }

        private static IsolatedStorageFile Store
        {
            get { return IsolatedStorageFile.GetUserStoreForApplication(); }
        }

        public bool DatabaseExists()
        {
            return Store.FileExists(fileName);
        }

        public void CreateDatabase()
        {
            if (DatabaseExists()) throw new InvalidOperationException("Database exists: " + fileName);
            Write();
        }

        public void SubmitChanges()
        {
            foreach (var table in tables) table.Submit();
            Write();
        }

        private void Write()
        {
            var root = new XElement("database", tables.Select(t => t.ToXml()));
            using (var file = Store.CreateFile(fileName)) root.Save(file);
        }

        /// <summary>
        /// Does nothing in this stub, whereas the real DataContext releases its connection to the
        /// database.
        /// </summary>
        public void Dispose()
        {
        }
    }

    internal interface ITable
    {
        string Name { get; }

        void Read(XElement table);

        void Submit();

        XElement ToXml();
    }

    public sealed class Table<TEntity> : ITable where TEntity : class
    {
        private readonly List<TEntity> rows = new List<TEntity>();
        private readonly List<TEntity> inserts = new List<TEntity>();
        private readonly PropertyInfo[] columns = typeof(TEntity).GetProperties().Where(p => p.IsDefined(typeof(ColumnAttribute))).ToArray();

        private Table()
        {
        }

        public string Name
        {
            get { return typeof(TEntity).GetCustomAttribute<TableAttribute>()?.Name ?? typeof(TEntity).Name; }
        }

        public void InsertOnSubmit(TEntity entity)
        {
            inserts.Add(entity);
        }

        void ITable.Read(XElement table)
        {
            if (table == null) return;
            foreach (var row in table.Elements("row"))
            {
                var entity = (TEntity)Activator.CreateInstance(typeof(TEntity));
                foreach (var column in columns)
                {
                    var value = row.Element(column.Name);
                    if (value != null) column.SetValue(entity, Convert.ChangeType(value.Value, column.PropertyType, CultureInfo.InvariantCulture));
                }
                rows.Add(entity);
            }
        }

        void ITable.Submit()
        {
            foreach (var column in columns.Where(c => c.GetCustomAttribute<ColumnAttribute>().IsDbGenerated))
            {
                int next = rows.Select(r => Convert.ToInt32(column.GetValue(r))).DefaultIfEmpty(0).Max();
                foreach (var entity in inserts) column.SetValue(entity, Convert.ChangeType(++next, column.PropertyType));
            }
            rows.AddRange(inserts);
            inserts.Clear();
        }

        XElement ITable.ToXml()
        {
            return new XElement(Name, rows.Select(r => new XElement("row",
                columns.Where(c => c.GetValue(r) != null)
                    .Select(c => new XElement(c.Name, Convert.ToString(c.GetValue(r), CultureInfo.InvariantCulture))))));
        }
    }
}
