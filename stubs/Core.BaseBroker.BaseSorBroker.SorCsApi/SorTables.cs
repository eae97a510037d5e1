// Stand-in for the SOR gateway API's result tables (Core.BaseBroker.BaseSorBroker.SorCsApi):
// SorTaskResult, SorTable, SorFields, SorField and the order states TSorOrderSt, as the SOR
// brokers (BaseSorBroker, FentaVio, TelmeTro) read them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Core.BaseBroker.BaseSorBroker.SorCsApi
{
    /// <summary>
    /// SOR order states, as carried in the OrderSt and ReqStep report fields.
    /// </summary>
    public enum TSorOrderSt
    {
        Sending = 0,
        Sent = 1,
        Accepted = 2,
        PartFilled = 3,
        FullFilled = 4,
        NewReject = 5,
        Finished = 6,
        Stopped = 7,
        Send1OkRcv1Reject = 8,
        Send1OkPoll1Reject = 9,
        ExchgKilled = 10,
        ExchgKilled2 = 11,
        ExchgKilled3 = 12,
    }

    public class SorFieldProperties
    {
        public string Name { get; internal set; }
    }

    public class SorField
    {
        public int Index { get; internal set; }
        public SorFieldProperties Properties { get; } = new SorFieldProperties();
    }

    public class SorFields
    {
        private readonly List<SorField> _fields = new List<SorField>();

        internal SorFields(IEnumerable<string> names)
        {
            foreach (var name in names)
            {
                var f = new SorField { Index = _fields.Count };
                f.Properties.Name = name;
                _fields.Add(f);
            }
        }

        public uint Count => (uint)_fields.Count;

        public SorField this[string name] => NameField(name);

        public SorField NameField(string name) => _fields.FirstOrDefault(f => f.Properties.Name == name);

        public SorField IndexField(uint index) => index < _fields.Count ? _fields[(int)index] : null;

        internal IEnumerable<string> Names => _fields.Select(f => f.Properties.Name);
    }

    public class SorTable
    {
        private readonly List<string[]> _records = new List<string[]>();

        public string Name { get; }
        public SorFields Fields { get; }
        public bool IsInvalid { get; }
        public uint RecordsCount => (uint)_records.Count;

        internal SorTable(string name, params string[] fieldNames)
        {
            Name = name;
            Fields = new SorFields(fieldNames);
        }

        private SorTable()
        {
            Name = "";
            Fields = new SorFields(new string[0]);
            IsInvalid = true;
        }

        internal static SorTable Invalid => new SorTable();

        internal SorTable Add(params string[] record)
        {
            _records.Add(record);
            return this;
        }

        public string RecordField(uint record, SorField field)
        {
            return field == null ? "" : RecordIndexField(record, (uint)field.Index);
        }

        public string RecordIndexField(uint record, uint fieldIndex)
        {
            if (record >= _records.Count) return "";
            var rec = _records[(int)record];
            return fieldIndex < rec.Length ? rec[fieldIndex] : "";
        }

        internal void AppendTo(StringBuilder sb)
        {
            sb.Append('#').Append(Name).Append('\n').Append(string.Join("\u0001", Fields.Names));
            foreach (var rec in _records)
                sb.Append('\n').Append(string.Join("\u0001", rec));
            sb.Append('\n');
        }
    }

    /// <summary>
    /// The answer to a task (log-on sign result or query), as named tables.
    /// </summary>
    public class SorTaskResult
    {
        private readonly List<SorTable> _tables;

        internal SorTaskResult(string workID, IEnumerable<SorTable> tables)
        {
            WorkID = workID;
            _tables = tables.ToList();
            var sb = new StringBuilder("-----" + workID + "\n");
            foreach (var t in _tables) t.AppendTo(sb);
            OrigResult = sb.ToString();
        }

        public string WorkID { get; }
        public string OrigResult { get; }
        public uint TablesCount => (uint)_tables.Count;

        public SorTable IndexTable(uint index) => index < _tables.Count ? _tables[(int)index] : SorTable.Invalid;

        public SorTable NameTable(string name) => _tables.FirstOrDefault(t => t.Name == name) ?? SorTable.Invalid;
    }
}
