/*
 * Turns the account table from a SOR login result into SorAcc entries keyed by the same account
 * key AccRec uses. Each entry records the account's certificate type, market flags and certificate
 * description.
 */
using System;
using System.Collections.Generic;
using Core.BaseBroker.BaseSorBroker.SorCsApi;

namespace Core.BaseBroker.BaseSorBroker
{
    /// <summary>
    /// SOR 帳號的可交易市場
    /// </summary>
    [Flags]
    public enum SorMktFlags
    {
        /// <summary>
        /// Bit values combine, e.g. 3 means TwStk and TwFut.
        /// </summary>
        None = 0,
        TwStk = 1,
        TwFut = 2,
        FrStk = 4,
        FrFut = 8,
    }

    /// <summary>
    /// 登入結果中的一個帳號
    /// </summary>
    public class SorAcc
    {
        public string Key { get; set; }
        public string CaType { get; set; }
        public SorMktFlags MktFlag { get; set; }
        public string CertDesc { get; set; }

        public override string ToString() => $"{Key}, CaType={CaType}, MktFlag={MktFlag}, Cert={CertDesc}";
    }

    /// <summary>
    /// 登入結果的帳號表 (BrkNo, IvacNo, SubacNo, CaType, MktFlag, CertDesc)，以帳號鍵為索引
    /// </summary>
    public class Accs : Dictionary<string, SorAcc>
    {
        public void SorTableParser(SorTable table)
        {
            var f = table.Fields;
            for (uint r = 0; r < table.RecordsCount; r++)
            {
                // A missing or non-numeric MktFlag parses to 0, which is None.
                int.TryParse(table.RecordField(r, f.NameField("MktFlag")), out int mkt);
                var acc = new SorAcc
                {
                    Key = AccRec.GenerateAccKey(table.RecordField(r, f.NameField("BrkNo")), table.RecordField(r, f.NameField("IvacNo")), table.RecordField(r, f.NameField("SubacNo"))),
                    CaType = table.RecordField(r, f.NameField("CaType")),
                    MktFlag = (SorMktFlags)mkt,
                    CertDesc = table.RecordField(r, f.NameField("CertDesc")),
                };
                // Assigned through the indexer, so a later row with the same key replaces the
                // earlier one instead of throwing.
                this[acc.Key] = acc;
            }
        }
    }
}
