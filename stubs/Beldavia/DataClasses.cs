// Stand-in for the Beldavia V3 client API: entities and relationships, each a row of its family's table.
// Keys come from MI_KEYS, which also tells an entity key's family.
using System;
using System.Collections.Generic;
using System.Linq;
using Beldavia.Core.Internals;
using Beldavia.Core.Metadata;
using Beldavia.Core.Security.ApplicationUser;
using Beldavia.Core.Uom;

namespace Beldavia.Core.DataManager.DataClasses
{
    public static class DataClassConstants
    {
        public const int ENTY_DELETEACTION_DESTROY = 1;
    }

    public abstract class DataObject
    {
        private readonly ApplicationUser _user;
        private readonly string _keyColumn;
        private int _deleteAction;

        protected DataObject(ApplicationUser user, long familyKey, string keyColumn)
        {
            _user = user;
            _keyColumn = keyColumn;
            Family = MetadataReader.CreateInstance(user).FindFamily(familyKey);
            Fields = new DataFieldCollection();
            foreach (Field field in Family.Fields)
            {
                Fields.Add(new DataField(field));
            }
        }

        public long Key { get; private set; }
        public Family Family { get; private set; }
        public DataFieldCollection Fields { get; private set; }

        /// <summary>Columns beside the key and the fields that a new row is written with.</summary>
        protected virtual Dictionary<string, object> LinkColumns()
        {
            return new Dictionary<string, object>();
        }

        /// <summary>Reads the family's one row that the condition finds into this object; throws where there is none.</summary>
        protected Dictionary<string, object> Load(string condition, params object[] args)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (var connection = Database.Open(_user))
            using (var reader = Database.Prepare(connection, "SELECT * FROM [" + Family.ID + "] WHERE " + condition, args).ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.GetValue(i);
                    }
                    rows.Add(row);
                }
            }
            if (rows.Count == 0)
            {
                throw new BeldaviaException("No record of family " + Family.ID + " where " + condition + ": " + string.Join(", ", args));
            }
            Key = Convert.ToInt64(rows[0][_keyColumn]);
            foreach (DataField field in Fields)
            {
                field.Value = rows[0].ContainsKey(field.ID) ? rows[0][field.ID] : DBNull.Value;
            }
            return rows[0];
        }

        public void MarkForDelete(int deleteAction)
        {
            _deleteAction = deleteAction;
        }

        /// <summary>Writes the object: inserts a new one, updates an existing one, or deletes one marked for it.</summary>
        public void Update()
        {
            string table = "[" + Family.ID + "]";
            if (_deleteAction == DataClassConstants.ENTY_DELETEACTION_DESTROY)
            {
                Database.Execute(_user, "DELETE FROM " + table + " WHERE " + _keyColumn + " = @0", Key);
                Database.Execute(_user, "DELETE FROM MI_KEYS WHERE KEY_VALUE = @0", Key);
                return;
            }
            List<DataField> written = Fields.Where(f => !f.MetadataField.IsCalculated).ToList();
            List<object> args = new List<object> { Key };
            args.AddRange(written.Select(f => f.Value));
            if (Key == 0)
            {
                Key = Convert.ToInt64(Database.Execute(_user, "INSERT INTO MI_KEYS (FMLY_KEY) VALUES (@0); SELECT last_insert_rowid()", Family.Key));
                args[0] = Key;
                List<string> columns = new List<string> { _keyColumn };
                columns.AddRange(written.Select(f => "[" + f.ID + "]"));
                foreach (KeyValuePair<string, object> link in LinkColumns())
                {
                    columns.Add(link.Key);
                    args.Add(link.Value);
                }
                Database.Execute(_user, "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" +
                    string.Join(", ", Enumerable.Range(0, columns.Count).Select(i => "@" + i)) + ")", args.ToArray());
            }
            else
            {
                Database.Execute(_user, "UPDATE " + table + " SET " + string.Join(", ", written.Select((f, i) => "[" + f.ID + "] = @" + (i + 1))) +
                    " WHERE " + _keyColumn + " = @0", args.ToArray());
            }
            Load(_keyColumn + " = @0", Key);
        }

        public void Dispose()
        {
        }
    }

    public class Entity : DataObject
    {
        private Entity(ApplicationUser user, long familyKey) : base(user, familyKey, "ENTY_KEY")
        {
        }

        public static Entity NewEntity(ApplicationUser user, long familyKey)
        {
            return new Entity(user, familyKey);
        }

        public static Entity ExistingEntity(ApplicationUser user, long key)
        {
            List<object[]> rows = Database.Select(user, "SELECT FMLY_KEY FROM MI_KEYS WHERE KEY_VALUE = @0", key);
            if (rows.Count == 0)
            {
                throw new BeldaviaException("No entity with key " + key);
            }
            Entity entity = new Entity(user, Convert.ToInt64(rows[0][0]));
            entity.Load("ENTY_KEY = @0", key);
            return entity;
        }
    }

    public class Relationship : DataObject
    {
        private Relationship(ApplicationUser user, long familyKey, Entity predecessor, Entity successor) : base(user, familyKey, "ENRL_KEY")
        {
            Predecessor = predecessor;
            Successor = successor;
        }

        public Entity Predecessor { get; private set; }
        public Entity Successor { get; private set; }

        protected override Dictionary<string, object> LinkColumns()
        {
            return new Dictionary<string, object> { { "PRED_ENTY_KEY", Predecessor.Key }, { "SUCC_ENTY_KEY", Successor.Key } };
        }

        public static Relationship NewRelationship(ApplicationUser user, long familyKey, Entity predecessor, Entity successor)
        {
            return new Relationship(user, familyKey, predecessor, successor);
        }

        public static Relationship ExistingRelationship(ApplicationUser user, long familyKey, Entity predecessor, Entity successor)
        {
            Relationship relationship = new Relationship(user, familyKey, predecessor, successor);
            relationship.Load("PRED_ENTY_KEY = @0 AND SUCC_ENTY_KEY = @1", predecessor.Key, successor.Key);
            return relationship;
        }
    }

    public class DataFieldCollection : List<DataField>
    {
        public DataField this[string id]
        {
            get { return Find(f => f.ID == id); }
        }
    }

    public class DataField
    {
        internal DataField(Field metadataField)
        {
            MetadataField = metadataField;
            Value = DBNull.Value;
            if (metadataField.UnitOfMeasure != null)
            {
                UnitOfMeasure = new UnitOfMeasure(metadataField.UnitOfMeasure);
            }
            if (metadataField.PickList != null)
            {
                PickList = new PickList();
                foreach (string item in metadataField.PickList.Split('|'))
                {
                    PickList.Add(new PickListItem { Value = item });
                }
            }
        }

        public long Key { get { return MetadataField.Key; } }
        public string ID { get { return MetadataField.ID; } }
        public object Value { get; set; }
        public Field MetadataField { get; private set; }
        public UnitOfMeasure UnitOfMeasure { get; private set; }
        public PickList PickList { get; private set; }
        public bool IsDisabled { get { return MetadataField.IsDisabled; } }
        public bool IsRequired { get { return MetadataField.IsRequired; } }
    }

    public class PickList : List<PickListItem>
    {
    }

    public class PickListItem
    {
        public object Value { get; internal set; }
    }
}
