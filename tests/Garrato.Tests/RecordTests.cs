/*
 * Builds a MasterRecordTable in memory with one saving table, "assets", whose authored data holds
 * "bread" in sub-table "food". Private serialized fields are filled by reflection, as asset
 * loading would fill them. The tests look up, add and remove records by ID, table and sub-table,
 * and check labels. They also check the round trip of SaveTableStates, ResetTable and
 * LoadTableStates, and that unknown tables, unknown record types and null saved entries are passed
 * over.
 */
using System.Collections.Generic;
using System.Reflection;
using Garrato.RecordSystem;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class RecordTests
    {
        /// <summary>A master table with one saving "assets" table whose authored data holds "bread" in sub-table "food".</summary>
        private static MasterRecordTable MakeMasterTable()
        {
            PlayerLoop.Reset();
            RecordTable<SORecord> authored = new RecordTable<SORecord>();
            // The record's ID names its own table and sub-table, matching where it is stored.
            authored.AddRecord("bread", new SORecord { id = new RecordID("bread", "assets", "food") }, "food");
            // Label None marks the record as authored rather than added.
            authored.GetRecord("bread", "food").label = RecordLabel.None;
            SORecordTableAsset asset = ScriptableObject.CreateInstance<SORecordTableAsset>();
            // The field is declared on the generic base class, and GetField with NonPublic finds
            // private fields only on the exact type asked, so the owner is passed separately.
            SetField(asset, typeof(RecordTableAsset<SORecord>), "recordTable", authored);
            SORecordTableWrapper wrapper = new SORecordTableWrapper { enableSaving = true };
            SetField(wrapper, typeof(SORecordTableWrapper), "table", asset);

            MasterRecordTable master = ScriptableObject.CreateInstance<MasterRecordTable>();
            // The dictionary key "assets" is the table name that the lookups use.
            master.tables = new Dictionary<string, RecordTableWrapper> { { "assets", wrapper } };
            return master;
        }

        /// <summary>Sets an Odin-serialized private field, as loading the asset would.</summary>
        private static void SetField(object target, System.Type owner, string name, object value)
        {
            // If no field has that name, GetField returns null and the SetValue call throws.
            owner.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        [Fact]
        public void RecordsAreFoundByIdAndTheirChangesGoThroughTheTableSave()
        {
            MasterRecordTable master = MakeMasterTable();
            SORecord sword = new SORecord();
            Assert.True(master.AddRecord("sword", sword, "assets", "weapons"));
            Assert.Same(sword, master.GetRecord("sword", "assets", "weapons"));
            Assert.Equal(new RecordID("sword", "assets", "weapons"), sword.id);
            // Adding at runtime assigns the full ID and labels the record Added.
            Assert.Equal(RecordLabel.Added, sword.label);
            Assert.NotNull(master.GetRecord("bread", "assets", "food"));
            Assert.True(master.RemoveRecord(master.GetRecord("bread", "assets", "food")));

            Dictionary<string, object> saved = master.SaveTableStates();
            // A reset returns to the authored data: the added sword is gone and the removed bread
            // is back.
            master.ResetTable();
            Assert.Null(master.GetRecord("sword", "assets", "weapons"));
            Assert.NotNull(master.GetRecord("bread", "assets", "food"));

            // Loading applies both the saved addition and the saved removal again.
            master.LoadTableStates(saved);
            Garrato.RecordSystem.Record loaded = master.GetRecord("sword", "assets", "weapons");
            // The record is rebuilt as an SORecord with its saved ID.
            Assert.IsType<SORecord>(loaded);
            Assert.Equal(sword.id, loaded.id);
            Assert.Null(master.GetRecord("bread", "assets", "food"));
        }

        [Fact]
        public void UnknownTablesAndBrokenSavedEntriesAreSkipped()
        {
            MasterRecordTable master = MakeMasterTable();
            // Adding to a table name the master does not know fails instead of creating the table.
            Assert.False(master.AddRecord("sword", new SORecord(), "missing", "weapons"));
            Assert.Null(master.GetRecord("sword", "missing", "weapons"));
            Assert.Null(master.GetRecord("bread", "assets", "drinks"));
            Assert.False(master.GetTable("assets").RemoveRecord("cake", "food"));

            RecordState unknownType = new SORecord { id = new RecordID("ghost", "assets", "food"), label = RecordLabel.Added }.SaveRecord();
            // A type name that resolves to no class.
            unknownType.type = "Garrato.RecordSystem.NoSuchRecord";
            RecordTableState state = new RecordTableState
            {
                records = new List<RecordState> { unknownType, null },
                removedRecords = new List<string[]> { new[] { "bread" }, null }
            };
            master.LoadTableStates(new Dictionary<string, object> { { "assets", state }, { "missing", null } });
            // Bread is still present after loading this state.
            Assert.NotNull(master.GetRecord("bread", "assets", "food"));
            // The entry with the unresolvable type creates no record.
            Assert.Null(master.GetRecord("ghost", "assets", "food"));

            ((SORecordTableWrapper)master.GetTable("assets")).enableSaving = false;
            // With saving off, the "assets" key is still in the result but its state is null.
            Assert.Null(master.SaveTableStates()["assets"]);
        }
    }
}
