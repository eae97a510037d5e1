/*
 * Indexes the tables returned by SOR sign-in. The ReqTables listing maps command names to IDs, and
 * every other table is filed by its "req.", "ord." or "rpt." prefix under the name that follows.
 * Each new result fully replaces the previous one, and one lock covers all four maps so readers
 * never see a half-built set.
 */
using System.Collections.Generic;
using Core.BaseBroker.BaseSorBroker.SorCsApi;

namespace Core.BaseBroker.BaseSorBroker
{
    /// <summary>
    /// 委託表 (查詢與回報的委託欄位)
    /// </summary>
    public class OrdTable
    {
        public SorTable SorTable { get; }
        public OrdTable(SorTable table) { SorTable = table; }
    }

    /// <summary>
    /// 回報表 (新單/刪改/成交回報的欄位)
    /// </summary>
    public class RptTable
    {
        public SorTable SorTable { get; }
        public RptTable(SorTable table) { SorTable = table; }
    }

    /// <summary>
    /// 登入簽章結果中的指令表與回報表:
    /// ReqTables(Name, ID) 列出可用的指令；req.名稱 為指令欄位；ord.名稱 為委託表；rpt.名稱 為回報表。
    /// </summary>
    public class SorTablesManager
    {
        /// <summary>
        /// Its lock guards all four dictionaries.
        /// </summary>
        private readonly Dictionary<string, string> _reqIDs = new Dictionary<string, string>();
        private readonly Dictionary<string, SorTable> _reqTables = new Dictionary<string, SorTable>();
        private readonly Dictionary<string, OrdTable> _ordTables = new Dictionary<string, OrdTable>();
        private readonly Dictionary<string, RptTable> _rptTables = new Dictionary<string, RptTable>();

        public void ParseSgnResult(SorTaskResult result)
        {
            lock (_reqIDs)
            {
                // Clearing first drops any table that is absent from the new result.
                _reqIDs.Clear();
                _reqTables.Clear();
                _ordTables.Clear();
                _rptTables.Clear();

                var reqs = result.NameTable("ReqTables");
                var name = reqs.Fields.NameField("Name");
                var id = reqs.Fields.NameField("ID");
                // A repeated name keeps the last ID.
                for (uint r = 0; r < reqs.RecordsCount; r++)
                    _reqIDs[reqs.RecordField(r, name)] = reqs.RecordField(r, id);

                for (uint t = 0; t < result.TablesCount; t++)
                {
                    var table = result.IndexTable(t);
                    // The prefix is stripped, so "req.X" is stored as "X"; tables without a known
                    // prefix are ignored.
                    if (table.Name.StartsWith("req.")) _reqTables[table.Name.Substring(4)] = table;
                    else if (table.Name.StartsWith("ord.")) _ordTables[table.Name.Substring(4)] = new OrdTable(table);
                    else if (table.Name.StartsWith("rpt.")) _rptTables[table.Name.Substring(4)] = new RptTable(table);
                }
            }
        }

        public bool TryGetReqTableID(string tableName, out string tableID)
        {
            lock (_reqIDs) return _reqIDs.TryGetValue(tableName, out tableID);
        }

        public SorTable ReqTable(string tableName)
        {
            // Unknown names give null here, and false from TryGetReqTableID.
            lock (_reqIDs) return _reqTables.TryGetValue(tableName, out var t) ? t : null;
        }

        public OrdTable OrdTable(string tableName)
        {
            lock (_reqIDs) return _ordTables.TryGetValue(tableName, out var t) ? t : null;
        }

        public RptTable RptTable(string tableName)
        {
            lock (_reqIDs) return _rptTables.TryGetValue(tableName, out var t) ? t : null;
        }
    }
}
