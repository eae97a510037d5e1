// Stand-in for the order control's interop interfaces (TalreVia._DObberaOrd and its event
// interface _DObberaOrdEvents), declared with the members that AxTalreVia/ini_api.cs calls. The
// control itself is an ActiveX control hosted through AxHost, which Mono does not support, so
// nothing here runs the control: ObberaBroker's jobs are followed through the code.
namespace TalreVia
{
    /// <summary>
    /// The order control's methods.
    /// </summary>
    public interface _DObberaOrd
    {
        int SetFutOrdConnection(string iD, string pass, string iP, int port);
        void DoLogout();
        string SendOrderF(string fCode, string commodityType, string branchID, string acNo, string subAcNo, string ordNo, string bSCode, string futNo, string pri1, string qty1, string offSet, string priType, string ordCond, string bSCode2, string futNo2);
        int ReportQuery(string func, string bhno, string acNo, string suba, string stus, string kind, string cflg);
        int DealQuery(string func, string bhno, string acNo, string suba, string kind);
        int UserDefinsFunc(string @params, string workID);
        void SetLog(int enable);
        void SetWaitOrdResult(int wait);
        string RfSendOrder(string fCode, string orderMarket, string branchID, string acNo, string subAcNo, string ordNo, string bSCode, string futNo, string priceType, string pri1, string pri2, string qty, string offSet);
        int RfReportQuery(string bhno, string acNo, string suba, string stus, string cflg, string exch);
        int RfDealQuery(string bhno, string acNo, string suba, string exch);
        void SetSource(string ordSource, string flag);
        object getSelf();
    }

    /// <summary>
    /// The order control's events, called through the connection point.
    /// </summary>
    public interface _DObberaOrdEvents
    {
        void OnLogonS(int tLinkStatus, string accList, string casq, string cast);
        void OnReportQuery(int rowCount, string results);
        void OnDealQuery(int rowCount, string results);
        void OnUserDefinsFuncResult(int rowCount, string results, string workID);
        void OnOrdRptF(string omkt, string mktt, string cmbf, string statusc, string ts_Code, string ts_Msg, string bhno, string acNo, string suba, string symb, string scnam, string o_Kind, string o_Type, string buys, string s_Buys, string o_Prc, string o_Qty, string work_Qty, string kill_Qty, string deal_Qty, string order_No, string t_Date, string o_Date, string o_Time, string o_Src, string o_Lin, string a_Prc, string oseq_No, string err_Code, string err_Msg, string r_Time, string d_Flag);
        void OnOrdMatF(string omkt, string buys, string cmbf, string bhno, string acNo, string suba, string symb, string scnam, string o_Kind, string s_Buys, string o_Prc, string a_Prc, string o_Qty, string deal_Qty, string t_Date, string d_Time, string order_No, string o_Src, string o_Lin, string oseq_No);
        void OnOrdResult(int iD, string result);
        void OnRfOrdRptRF(string exchange, string omkt, string statusc, string ts_Code, string ts_Msg, string bhno, string acNo, string suba, string symb, string scnam, string o_Kind, string buys, string s_Buys, string priceType, string o_Prc1, string o_Prc2, string o_Qty, string work_Qty, string kill_Qty, string deal_Qty, string order_No, string o_Date, string o_Time, string o_Src, string o_Lin, string a_Prc, string oseq_No, string err_Code, string err_Msg, string r_Time, string d_Flag);
        void OnRfOrdMatRF(string exchange, string omkt, string bhno, string acNo, string suba, string symb, string scnam, string o_Kind, string buys, string s_Buys, string priceType, string o_Prc1, string o_Prc2, string a_Prc, string o_Qty, string deal_Qty, string o_Date, string d_Time, string order_No, string o_Src, string o_Lin, string oseq_No);
        void OnRfOrdResult(int iD, string result);
        void OnRfReportQuery(int rowCount, string results);
        void OnRfDealQuery(int rowCount, string results);
    }
}
