/*
 * Wraps an ActiveX control in a Windows Forms host so managed code can call its connection, order,
 * query and logging methods and receive its callbacks as .NET events. AxObberaOrd forwards each
 * call to the COM interface held in ocx, which AxHost fills through AttachInterfaces once the
 * control exists; until then every wrapper method throws instead of calling. Callbacks run the
 * other way: the control calls AxObberaOrdEventMulticaster through the connection point opened in
 * CreateSink, the multicaster copies the arguments into one of the plain event classes, and the
 * matching internal RaiseOn method on AxObberaOrd invokes whatever handlers are subscribed. The
 * event classes hold nothing but public fields copied from their constructor arguments.
 */
namespace AxTalreVia
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using TalreVia;

    /// <summary>
    /// DefaultEvent makes OnLogonS the event a designer offers first for this control. The class id
    /// in ClsidAttribute and the string handed to the base constructor are the same value, and both
    /// must name the same COM class, so a change to one needs the same change to the other.
    /// </summary>
    [DefaultEvent("OnLogonS"), DesignTimeVisible(true), ClsidAttribute("{70aa5e9a-4564-4c29-9403-4407fe8a7358}")]
    public class AxObberaOrd : AxHost
    {
        /// <summary>
        /// Typed interface to the live control, set only by AttachInterfaces; every public wrapper
        /// method tests it for null before forwarding, so it is the single gate between this class
        /// and the control.
        /// </summary>
        private _DObberaOrd ocx;
        /// <summary>
        /// Kept in a field so the sink object stays referenced from this control for as long as the
        /// connection point may call it.
        /// </summary>
        private AxObberaOrdEventMulticaster eventMulticaster;
        /// <summary>
        /// Handle for the event connection created in CreateSink and released in DetachSink; it is
        /// null if CreateSink never ran or failed before assigning it.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;
        
        /// <summary>
        /// Requests the window handle in the constructor instead of when the control is first
        /// shown. AxHost brings the control up as part of creating the handle, which lets callers
        /// use the wrapper methods on an instance that is never placed on a visible form.
        /// </summary>
        public AxObberaOrd()
            : base("70aa5e9a-4564-4c29-9403-4407fe8a7358")
        {
            CreateHandle();
        }

        /// <summary>
        /// Like every forwarding method in this class, throws InvalidActiveXStateException naming
        /// itself when ocx is null, otherwise passes its arguments through unchanged and returns
        /// the control's result as is. The meaning of the returned int is defined by the control
        /// and is not checked here.
        /// </summary>
        public virtual int SetFutOrdConnection(string iD, string pass, string iP, int port)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SetFutOrdConnection", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.SetFutOrdConnection(iD, pass, iP, port);
        }

        /// <summary>
        /// Forwards with no return value and changes no field here; ocx, the sink and subscribed
        /// handlers all stay as they were.
        /// </summary>
        public virtual void DoLogout()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("DoLogout", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.DoLogout();
        }

        /// <summary>
        /// All fifteen values, prices and quantities included, go to the control as strings in
        /// exactly this positional order. Nothing here parses, trims or validates them, so a
        /// swapped or empty argument reaches the control unchanged. The returned string is whatever
        /// the control produces.
        /// </summary>
        public virtual string SendOrderF(string fCode, string commodityType, string branchID, string acNo, string subAcNo, string ordNo, string bSCode, string futNo, string pri1, string qty1, string offSet, string priType, string ordCond, string bSCode2, string futNo2)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SendOrderF", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.SendOrderF(fCode, commodityType, branchID, acNo, subAcNo, ordNo, bSCode, futNo, pri1, qty1, offSet, priType, ordCond, bSCode2, futNo2);
        }

        /// <summary>
        /// Returns the control's int immediately. The multicaster has a separate OnReportQuery
        /// callback that carries a row count and a single results string, raised through the
        /// OnReportQuery event.
        /// </summary>
        public virtual int ReportQuery(string func, string bhno, string acNo, string suba, string stus, string kind, string cflg)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("ReportQuery", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.ReportQuery(func, bhno, acNo, suba, stus, kind, cflg);
        }

        /// <summary>
        /// Same pattern as ReportQuery with two fewer arguments; the matching callback is
        /// OnDealQuery, again a row count plus one results string.
        /// </summary>
        public virtual int DealQuery(string func, string bhno, string acNo, string suba, string kind)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("DealQuery", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.DealQuery(func, bhno, acNo, suba, kind);
        }

        /// <summary>
        /// The @ prefix only lets the C# keyword params serve as a parameter name. The workID
        /// string is passed to the control, and OnUserDefinsFuncResult also carries a workID
        /// string, which a caller can compare to tie a result to its request.
        /// </summary>
        public virtual int UserDefinsFunc(string @params, string workID)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("UserDefinsFunc", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.UserDefinsFunc(@params, workID);
        }

        /// <summary>
        /// Takes an int, not a bool; the value is forwarded exactly as given, so any mapping of
        /// values to on or off is decided by the control.
        /// </summary>
        public virtual void SetLog(int enable)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SetLog", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetLog(enable);
        }

        /// <summary>
        /// Forwards the int unchanged, with the same null check as the other methods; nothing in
        /// this class reads it back.
        /// </summary>
        public virtual void SetWaitOrdResult(int wait)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SetWaitOrdResult", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetWaitOrdResult(wait);
        }

        /// <summary>
        /// Thirteen strings in fixed positional order, including a price type and two price fields;
        /// as with SendOrderF no value is converted or checked before the call.
        /// </summary>
        public virtual string RfSendOrder(string fCode, string orderMarket, string branchID, string acNo, string subAcNo, string ordNo, string bSCode, string futNo, string priceType, string pri1, string pri2, string qty, string offSet)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("RfSendOrder", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.RfSendOrder(fCode, orderMarket, branchID, acNo, subAcNo, ordNo, bSCode, futNo, priceType, pri1, pri2, qty, offSet);
        }

        /// <summary>
        /// Its callback counterpart is OnRfReportQuery, which has the same row count and results
        /// shape as OnReportQuery but its own event class and delegate type.
        /// </summary>
        public virtual int RfReportQuery(string bhno, string acNo, string suba, string stus, string cflg, string exch)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("RfReportQuery", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.RfReportQuery(bhno, acNo, suba, stus, cflg, exch);
        }

        /// <summary>
        /// Returns the control's int; result rows arrive through the OnRfDealQuery callback.
        /// </summary>
        public virtual int RfDealQuery(string bhno, string acNo, string suba, string exch)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("RfDealQuery", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.RfDealQuery(bhno, acNo, suba, exch);
        }

        /// <summary>
        /// Passes both strings straight through and returns nothing.
        /// </summary>
        public virtual void SetSource(string ordSource, string flag)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SetSource", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetSource(ordSource, flag);
        }

        /// <summary>
        /// Returns whatever the control hands back, typed only as object; a caller has to cast it
        /// to use it.
        /// </summary>
        public virtual object getSelf()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("getSelf", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.getSelf();
        }

        /// <summary>
        /// Connects the multicaster to the control's _DObberaOrdEvents connection point. A failure
        /// here is only written to debug output. After one, none of the events below are raised,
        /// though method calls still work.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                this.eventMulticaster = new AxObberaOrdEventMulticaster(this);
                this.cookie = new AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(_DObberaOrdEvents));
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception);
            }
        }

        /// <summary>
        /// Disconnects the connection point. If CreateSink failed before cookie was assigned,
        /// cookie is null, the call throws, and the catch only writes the exception to debug
        /// output, so teardown still continues.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                this.cookie.Disconnect();
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception);
            }
        }

        /// <summary>
        /// If the control does not implement _DObberaOrd, the cast throws and the exception is only
        /// written to debug output. ocx then stays null, and every wrapper method throws
        /// InvalidActiveXStateException.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                this.ocx = (_DObberaOrd)GetOcx();
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception);
            }
        }

        /// <summary>
        /// Each event pairs with one internal RaiseOn method and one multicaster method, tied
        /// together only by the calls written below. Adding a callback therefore needs an event, a
        /// RaiseOn method, an event class, a delegate and a multicaster method, with parameter
        /// order kept in step with the COM interface.
        /// </summary>
        public event _DObberaOrdEvents_OnLogonSEventHandler OnLogonS;

        public event _DObberaOrdEvents_OnReportQueryEventHandler OnReportQuery;

        public event _DObberaOrdEvents_OnDealQueryEventHandler OnDealQuery;

        public event _DObberaOrdEvents_OnUserDefinsFuncResultEventHandler OnUserDefinsFuncResult;

        public event _DObberaOrdEvents_OnOrdRptFEventHandler OnOrdRptF;

        public event _DObberaOrdEvents_OnOrdMatFEventHandler OnOrdMatF;

        public event _DObberaOrdEvents_OnOrdResultEventHandler OnOrdResult;

        public event _DObberaOrdEvents_OnRfOrdRptRFEventHandler OnRfOrdRptRF;

        public event _DObberaOrdEvents_OnRfOrdMatRFEventHandler OnRfOrdMatRF;

        public event _DObberaOrdEvents_OnRfOrdResultEventHandler OnRfOrdResult;

        public event _DObberaOrdEvents_OnRfReportQueryEventHandler OnRfReportQuery;

        public event _DObberaOrdEvents_OnRfDealQueryEventHandler OnRfDealQuery;

        /// <summary>
        /// The null check makes raising with no subscribers a no-op. Handlers run on whichever
        /// thread the control uses for its callback, and an exception thrown by a handler
        /// propagates out of this method back into the multicaster method that called it.
        /// </summary>
        internal void RaiseOnOnLogonS(object sender, _DObberaOrdEvents_OnLogonSEvent e)
        {
            if (this.OnLogonS != null)
            {
                this.OnLogonS(sender, e);
            }
        }

        internal void RaiseOnOnReportQuery(object sender, _DObberaOrdEvents_OnReportQueryEvent e)
        {
            if (this.OnReportQuery != null)
            {
                this.OnReportQuery(sender, e);
            }
        }

        internal void RaiseOnOnDealQuery(object sender, _DObberaOrdEvents_OnDealQueryEvent e)
        {
            if (this.OnDealQuery != null)
            {
                this.OnDealQuery(sender, e);
            }
        }

        internal void RaiseOnOnUserDefinsFuncResult(object sender, _DObberaOrdEvents_OnUserDefinsFuncResultEvent e)
        {
            if (this.OnUserDefinsFuncResult != null)
            {
                this.OnUserDefinsFuncResult(sender, e);
            }
        }

        /// <summary>
        /// Same shape as the other RaiseOn methods; one event object is built per callback and that
        /// same instance is passed to every subscribed handler in turn.
        /// </summary>
        internal void RaiseOnOnOrdRptF(object sender, _DObberaOrdEvents_OnOrdRptFEvent e)
        {
            if (this.OnOrdRptF != null)
            {
                this.OnOrdRptF(sender, e);
            }
        }

        internal void RaiseOnOnOrdMatF(object sender, _DObberaOrdEvents_OnOrdMatFEvent e)
        {
            if (this.OnOrdMatF != null)
            {
                this.OnOrdMatF(sender, e);
            }
        }

        internal void RaiseOnOnOrdResult(object sender, _DObberaOrdEvents_OnOrdResultEvent e)
        {
            if (this.OnOrdResult != null)
            {
                this.OnOrdResult(sender, e);
            }
        }

        internal void RaiseOnOnRfOrdRptRF(object sender, _DObberaOrdEvents_OnRfOrdRptRFEvent e)
        {
            if (this.OnRfOrdRptRF != null)
            {
                this.OnRfOrdRptRF(sender, e);
            }
        }

        internal void RaiseOnOnRfOrdMatRF(object sender, _DObberaOrdEvents_OnRfOrdMatRFEvent e)
        {
            if (this.OnRfOrdMatRF != null)
            {
                this.OnRfOrdMatRF(sender, e);
            }
        }

        internal void RaiseOnOnRfOrdResult(object sender, _DObberaOrdEvents_OnRfOrdResultEvent e)
        {
            if (this.OnRfOrdResult != null)
            {
                this.OnRfOrdResult(sender, e);
            }
        }

        internal void RaiseOnOnRfReportQuery(object sender, _DObberaOrdEvents_OnRfReportQueryEvent e)
        {
            if (this.OnRfReportQuery != null)
            {
                this.OnRfReportQuery(sender, e);
            }
        }

        internal void RaiseOnOnRfDealQuery(object sender, _DObberaOrdEvents_OnRfDealQueryEvent e)
        {
            if (this.OnRfDealQuery != null)
            {
                this.OnRfDealQuery(sender, e);
            }
        }
    }


    /// <summary>
    /// Fields are public and writable. Since one instance goes to every handler in the invocation
    /// list, a handler that changes a field changes what later handlers see.
    /// </summary>
    public class _DObberaOrdEvents_OnLogonSEvent
    {
        public int tLinkStatus;
        public string accList;
        public string casq;
        public string cast;

        public _DObberaOrdEvents_OnLogonSEvent(int tLinkStatus, string accList, string casq, string cast)
        {
            this.tLinkStatus = tLinkStatus;
            this.accList = accList;
            this.casq = casq;
            this.cast = cast;
        }
    }

    /// <summary>
    /// The results text is stored as one string exactly as the control delivered it; nothing here
    /// splits it into rows or checks it against rowCount.
    /// </summary>
    public class _DObberaOrdEvents_OnReportQueryEvent
    {
        public int rowCount;
        public string results;

        public _DObberaOrdEvents_OnReportQueryEvent(int rowCount, string results)
        {
            this.rowCount = rowCount;
            this.results = results;
        }
    }

    public class _DObberaOrdEvents_OnDealQueryEvent
    {
        public int rowCount;
        public string results;

        public _DObberaOrdEvents_OnDealQueryEvent(int rowCount, string results)
        {
            this.rowCount = rowCount;
            this.results = results;
        }
    }

    /// <summary>
    /// Carries the workID string back alongside the row count and results, which lets a handler
    /// match this callback to the UserDefinsFunc call it answers.
    /// </summary>
    public class _DObberaOrdEvents_OnUserDefinsFuncResultEvent
    {
        public int rowCount;
        public string results;
        public string workID;

        public _DObberaOrdEvents_OnUserDefinsFuncResultEvent(int rowCount, string results, string workID)
        {
            this.rowCount = rowCount;
            this.results = results;
            this.workID = workID;
        }
    }

    /// <summary>
    /// Thirty-two string fields: prices, quantities, dates, times and codes all stay as text with
    /// no conversion. Constructor parameters, field assignments and the multicaster's OnOrdRptF
    /// parameters share one order, and that order must match the COM interface because values are
    /// bound by position, not by name.
    /// </summary>
    public class _DObberaOrdEvents_OnOrdRptFEvent
    {
        public string omkt;
        public string mktt;
        public string cmbf;
        public string statusc;
        public string ts_Code;
        public string ts_Msg;
        public string bhno;
        public string acNo;
        public string suba;
        public string symb;
        public string scnam;
        public string o_Kind;
        public string o_Type;
        public string buys;
        public string s_Buys;
        public string o_Prc;
        public string o_Qty;
        public string work_Qty;
        public string kill_Qty;
        public string deal_Qty;
        public string order_No;
        public string t_Date;
        public string o_Date;
        public string o_Time;
        public string o_Src;
        public string o_Lin;
        public string a_Prc;
        public string oseq_No;
        public string err_Code;
        public string err_Msg;
        public string r_Time;
        public string d_Flag;

        public _DObberaOrdEvents_OnOrdRptFEvent(string omkt, string mktt, string cmbf, string statusc, string ts_Code, string ts_Msg, string bhno, string acNo, string suba, string symb, string scnam, string o_Kind, string o_Type, string buys, string s_Buys, string o_Prc, string o_Qty, string work_Qty, string kill_Qty, string deal_Qty, string order_No, string t_Date, string o_Date, string o_Time, string o_Src, string o_Lin, string a_Prc, string oseq_No, string err_Code, string err_Msg, string r_Time, string d_Flag)
        {
            this.omkt = omkt;
            this.mktt = mktt;
            this.cmbf = cmbf;
            this.statusc = statusc;
            this.ts_Code = ts_Code;
            this.ts_Msg = ts_Msg;
            this.bhno = bhno;
            this.acNo = acNo;
            this.suba = suba;
            this.symb = symb;
            this.scnam = scnam;
            this.o_Kind = o_Kind;
            this.o_Type = o_Type;
            this.buys = buys;
            this.s_Buys = s_Buys;
            this.o_Prc = o_Prc;
            this.o_Qty = o_Qty;
            this.work_Qty = work_Qty;
            this.kill_Qty = kill_Qty;
            this.deal_Qty = deal_Qty;
            this.order_No = order_No;
            this.t_Date = t_Date;
            this.o_Date = o_Date;
            this.o_Time = o_Time;
            this.o_Src = o_Src;
            this.o_Lin = o_Lin;
            this.a_Prc = a_Prc;
            this.oseq_No = oseq_No;
            this.err_Code = err_Code;
            this.err_Msg = err_Msg;
            this.r_Time = r_Time;
            this.d_Flag = d_Flag;
        }
    }

    /// <summary>
    /// Twenty string fields in an order different from OnOrdRptFEvent's, with buys second and
    /// d_Time in place of the report time fields, so the two parameter lists cannot be copied from
    /// one another.
    /// </summary>
    public class _DObberaOrdEvents_OnOrdMatFEvent
    {
        public string omkt;
        public string buys;
        public string cmbf;
        public string bhno;
        public string acNo;
        public string suba;
        public string symb;
        public string scnam;
        public string o_Kind;
        public string s_Buys;
        public string o_Prc;
        public string a_Prc;
        public string o_Qty;
        public string deal_Qty;
        public string t_Date;
        public string d_Time;
        public string order_No;
        public string o_Src;
        public string o_Lin;
        public string oseq_No;

        public _DObberaOrdEvents_OnOrdMatFEvent(string omkt, string buys, string cmbf, string bhno, string acNo, string suba, string symb, string scnam, string o_Kind, string s_Buys, string o_Prc, string a_Prc, string o_Qty, string deal_Qty, string t_Date, string d_Time, string order_No, string o_Src, string o_Lin, string oseq_No)
        {
            this.omkt = omkt;
            this.buys = buys;
            this.cmbf = cmbf;
            this.bhno = bhno;
            this.acNo = acNo;
            this.suba = suba;
            this.symb = symb;
            this.scnam = scnam;
            this.o_Kind = o_Kind;
            this.s_Buys = s_Buys;
            this.o_Prc = o_Prc;
            this.a_Prc = a_Prc;
            this.o_Qty = o_Qty;
            this.deal_Qty = deal_Qty;
            this.t_Date = t_Date;
            this.d_Time = d_Time;
            this.order_No = order_No;
            this.o_Src = o_Src;
            this.o_Lin = o_Lin;
            this.oseq_No = oseq_No;
        }
    }

    /// <summary>
    /// iD is the only int field; result is stored as the control's string without parsing.
    /// </summary>
    public class _DObberaOrdEvents_OnOrdResultEvent
    {
        public int iD;
        public string result;
        public _DObberaOrdEvents_OnOrdResultEvent(int iD, string result)
        {
            this.iD = iD;
            this.result = result;

        }
    }

    /// <summary>
    /// Thirty-one string fields. Compared with OnOrdRptFEvent it adds exchange, priceType and a
    /// second order price, and has no mktt, cmbf, o_Type or t_Date field.
    /// </summary>
    public class _DObberaOrdEvents_OnRfOrdRptRFEvent
    {
        public string exchange;
        public string omkt;
        public string statusc;
        public string ts_Code;
        public string ts_Msg;
        public string bhno;
        public string acNo;
        public string suba;
        public string symb;
        public string scnam;
        public string o_Kind;
        public string buys;
        public string s_Buys;
        public string priceType;
        public string o_Prc1;
        public string o_Prc2;
        public string o_Qty;
        public string work_Qty;
        public string kill_Qty;
        public string deal_Qty;
        public string order_No;
        public string o_Date;
        public string o_Time;
        public string o_Src;
        public string o_Lin;
        public string a_Prc;
        public string oseq_No;
        public string err_Code;
        public string err_Msg;
        public string r_Time;
        public string d_Flag;
        
        public _DObberaOrdEvents_OnRfOrdRptRFEvent(string exchange, string omkt, string statusc
            , string ts_Code, string ts_Msg, string bhno, string acNo, string suba
            , string symb, string scnam, string o_Kind, string buys, string s_Buys
            , string priceType, string o_Prc1, string o_Prc2, string o_Qty, string work_Qty
            , string kill_Qty, string deal_Qty, string order_No, string o_Date, string o_Time
            , string o_Src, string o_Lin, string a_Prc, string oseq_No, string err_Code
            , string err_Msg, string r_Time, string d_Flag)
        {
            this.exchange = exchange; 
            this.omkt = omkt; 
            this.statusc = statusc; 
            this.ts_Code = ts_Code; 
            this.ts_Msg = ts_Msg; 
            this.bhno = bhno; 
            this.acNo = acNo; 
            this.suba = suba; 
            this.symb = symb; 
            this.scnam = scnam; 
            this.o_Kind = o_Kind; 
            this.buys = buys; 
            this.s_Buys = s_Buys; 
            this.priceType = priceType; 
            this.o_Prc1 = o_Prc1; 
            this.o_Prc2 = o_Prc2; 
            this.o_Qty = o_Qty; 
            this.work_Qty = work_Qty; 
            this.kill_Qty = kill_Qty; 
            this.deal_Qty = deal_Qty; 
            this.order_No = order_No; 
            this.o_Date = o_Date; 
            this.o_Time = o_Time; 
            this.o_Src = o_Src; 
            this.o_Lin = o_Lin; 
            this.a_Prc = a_Prc;
            this.oseq_No = oseq_No; 
            this.err_Code = err_Code; 
            this.err_Msg = err_Msg; 
            this.r_Time = r_Time; 
            this.d_Flag = d_Flag;
        }
    }

    /// <summary>
    /// Twenty-two string fields. Like OnRfOrdRptRFEvent it carries exchange, priceType and two
    /// order prices, and it uses d_Time for the time field.
    /// </summary>
    public class _DObberaOrdEvents_OnRfOrdMatRFEvent
    {
        public string exchange;
        public string omkt;
        public string bhno;
        public string acNo;
        public string suba;
        public string symb;
        public string scnam;
        public string o_Kind;
        public string buys;
        public string s_Buys;
        public string priceType;
        public string o_Prc1;
        public string o_Prc2;
        public string a_Prc;
        public string o_Qty;
        public string deal_Qty;
        public string o_Date;
        public string d_Time;
        public string order_No;
        public string o_Src;
        public string o_Lin;
        public string oseq_No;
        public _DObberaOrdEvents_OnRfOrdMatRFEvent(string exchange, string omkt, string bhno, string acNo, string suba, string symb, string scnam, string o_Kind, string buys, string s_Buys, string priceType, string o_Prc1, string o_Prc2, string a_Prc, string o_Qty, string deal_Qty, string o_Date, string d_Time, string order_No, string o_Src, string o_Lin, string oseq_No)
        {
            this.exchange = exchange; 
            this.omkt = omkt; 
            this.bhno = bhno;
            this.acNo = acNo; 
            this.suba = suba; 
            this.symb = symb; 
            this.scnam = scnam; 
            this.o_Kind = o_Kind; 
            this.buys = buys; 
            this.s_Buys = s_Buys; 
            this.priceType = priceType; 
            this.o_Prc1 = o_Prc1; 
            this.o_Prc2 = o_Prc2; 
            this.a_Prc = a_Prc; 
            this.o_Qty = o_Qty; 
            this.deal_Qty = deal_Qty; 
            this.o_Date = o_Date; 
            this.d_Time = d_Time; 
            this.order_No = order_No; 
            this.o_Src = o_Src; 
            this.o_Lin = o_Lin; 
            this.oseq_No = oseq_No;
        }
    }

    /// <summary>
    /// Same shape as OnOrdResultEvent but a separate type, so handlers for the two result callbacks
    /// take different event classes and cannot be mixed up.
    /// </summary>
    public class _DObberaOrdEvents_OnRfOrdResultEvent
    {
        public int iD;
        public string result;
        public _DObberaOrdEvents_OnRfOrdResultEvent(int iD, string result)
        {
            this.iD = iD;
            this.result = result;
        }
    }

    /// <summary>
    /// Same two fields as OnReportQueryEvent, kept as its own type to match its own delegate and
    /// event.
    /// </summary>
    public class _DObberaOrdEvents_OnRfReportQueryEvent
    {
        public int rowCount;
        public string results;
        public _DObberaOrdEvents_OnRfReportQueryEvent(int rowCount, string results)
        {
            this.rowCount = rowCount;
            this.results = results;
        }
    }

    /// <summary>
    /// Identical in shape to OnDealQueryEvent; only the event and delegate it belongs to differ.
    /// </summary>
    public class _DObberaOrdEvents_OnRfDealQueryEvent
    {
        public int rowCount;
        public string results;
        public _DObberaOrdEvents_OnRfDealQueryEvent(int rowCount, string results)
        {
            this.rowCount = rowCount;
            this.results = results;
        }
    }

    /// <summary>
    /// With ClassInterfaceType.None, COM sees only the _DObberaOrdEvents interface, which the
    /// connection point calls. Each method wraps its arguments in an event object. It passes the
    /// owning AxObberaOrd as sender, not itself.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxObberaOrdEventMulticaster : _DObberaOrdEvents
    {
        /// <summary>
        /// Set once in the constructor and dereferenced by every callback; all events end up raised
        /// on this one control.
        /// </summary>
        private AxObberaOrd parent;

        public AxObberaOrdEventMulticaster(AxObberaOrd parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// The control invokes this through the _DObberaOrdEvents connection point. Binding is by
        /// position, so this parameter order has to match both the interface and the event class
        /// constructor it feeds.
        /// </summary>
        public virtual void OnLogonS(int tLinkStatus, string accList, string casq, string cast)
        {
            _DObberaOrdEvents_OnLogonSEvent e = new _DObberaOrdEvents_OnLogonSEvent(tLinkStatus, accList, casq, cast);
            this.parent.RaiseOnOnLogonS(parent, e);
        }

        public virtual void OnReportQuery(int rowCount, string results)
        {
            _DObberaOrdEvents_OnReportQueryEvent e = new _DObberaOrdEvents_OnReportQueryEvent(rowCount, results);
            this.parent.RaiseOnOnReportQuery(parent, e);
        }

        public virtual void OnDealQuery(int rowCount, string results)
        {
            _DObberaOrdEvents_OnDealQueryEvent e = new _DObberaOrdEvents_OnDealQueryEvent(rowCount, results);
            this.parent.RaiseOnOnDealQuery(parent, e);
        }

        public virtual void OnUserDefinsFuncResult(int rowCount, string results, string workID)
        {
            _DObberaOrdEvents_OnUserDefinsFuncResultEvent e = new _DObberaOrdEvents_OnUserDefinsFuncResultEvent(rowCount, results, workID);
            this.parent.RaiseOnOnUserDefinsFuncResult(parent, e);
        }

        /// <summary>
        /// With thirty-two string parameters, swapping two of them still compiles but hands each
        /// value to the wrong field, so this list, the constructor call and the event class have to
        /// be edited together.
        /// </summary>
        public virtual void OnOrdRptF(string omkt, string mktt, string cmbf, string statusc, string ts_Code, string ts_Msg, string bhno, string acNo, string suba, string symb, string scnam, string o_Kind, string o_Type, string buys, string s_Buys, string o_Prc, string o_Qty, string work_Qty, string kill_Qty, string deal_Qty, string order_No, string t_Date, string o_Date, string o_Time, string o_Src, string o_Lin, string a_Prc, string oseq_No, string err_Code, string err_Msg, string r_Time, string d_Flag)
        {
            _DObberaOrdEvents_OnOrdRptFEvent e = new _DObberaOrdEvents_OnOrdRptFEvent(omkt, mktt, cmbf, statusc, ts_Code, ts_Msg, bhno, acNo, suba, symb, scnam, o_Kind, o_Type, buys, s_Buys, o_Prc, o_Qty, work_Qty, kill_Qty, deal_Qty, order_No, t_Date, o_Date, o_Time, o_Src, o_Lin, a_Prc, oseq_No, err_Code, err_Msg, r_Time, d_Flag);
            this.parent.RaiseOnOnOrdRptF(parent, e);
        }

        public virtual void OnOrdMatF(string omkt, string buys, string cmbf, string bhno, string acNo, string suba, string symb, string scnam, string o_Kind, string s_Buys, string o_Prc, string a_Prc, string o_Qty, string deal_Qty, string t_Date, string d_Time, string order_No, string o_Src, string o_Lin, string oseq_No)
        {
            _DObberaOrdEvents_OnOrdMatFEvent e = new _DObberaOrdEvents_OnOrdMatFEvent(omkt, buys, cmbf, bhno, acNo, suba, symb, scnam, o_Kind, s_Buys, o_Prc, a_Prc, o_Qty, deal_Qty, t_Date, d_Time, order_No, o_Src, o_Lin, oseq_No);
            this.parent.RaiseOnOnOrdMatF(parent, e);
        }

        /// <summary>
        /// Forwards the int iD and string result untouched; the multicaster keeps no state between
        /// callbacks.
        /// </summary>
        public virtual void OnOrdResult(int iD, string result)
        {
            _DObberaOrdEvents_OnOrdResultEvent e = new _DObberaOrdEvents_OnOrdResultEvent(iD, result);
            this.parent.RaiseOnOnOrdResult(parent, e);
        }

        public virtual void OnRfOrdRptRF(string exchange, string omkt, string statusc, string ts_Code, string ts_Msg, string bhno, string acNo, string suba, string symb, string scnam, string o_Kind, string buys, string s_Buys, string priceType, string o_Prc1, string o_Prc2, string o_Qty, string work_Qty, string kill_Qty, string deal_Qty, string order_No, string o_Date, string o_Time, string o_Src, string o_Lin, string a_Prc, string oseq_No, string err_Code, string err_Msg, string r_Time, string d_Flag)
        {
            _DObberaOrdEvents_OnRfOrdRptRFEvent e = new _DObberaOrdEvents_OnRfOrdRptRFEvent(exchange, omkt, statusc, ts_Code, ts_Msg, bhno, acNo, suba, symb, scnam, o_Kind, buys, s_Buys, priceType, o_Prc1, o_Prc2, o_Qty, work_Qty, kill_Qty, deal_Qty, order_No, o_Date, o_Time, o_Src, o_Lin, a_Prc, oseq_No, err_Code, err_Msg, r_Time, d_Flag);
            this.parent.RaiseOnOnRfOrdRptRF(parent, e);
        }

        /// <summary>
        /// Twenty-two strings, passed on in the same order as they arrive.
        /// </summary>
        public virtual void OnRfOrdMatRF(string exchange, string omkt, string bhno, string acNo, string suba, string symb, string scnam, string o_Kind, string buys, string s_Buys, string priceType, string o_Prc1, string o_Prc2, string a_Prc, string o_Qty, string deal_Qty, string o_Date, string d_Time, string order_No, string o_Src, string o_Lin, string oseq_No)
        {
            _DObberaOrdEvents_OnRfOrdMatRFEvent e = new _DObberaOrdEvents_OnRfOrdMatRFEvent(exchange, omkt, bhno, acNo, suba, symb, scnam, o_Kind, buys, s_Buys, priceType, o_Prc1, o_Prc2, a_Prc, o_Qty, deal_Qty, o_Date, d_Time, order_No, o_Src, o_Lin, oseq_No);
            this.parent.RaiseOnOnRfOrdMatRF(parent, e);
        }

        public virtual void OnRfOrdResult(int iD, string result)
        {
            _DObberaOrdEvents_OnRfOrdResultEvent e = new _DObberaOrdEvents_OnRfOrdResultEvent(iD, result);
            this.parent.RaiseOnOnRfOrdResult(parent, e);
        }

        public virtual void OnRfReportQuery(int rowCount, string results)
        {
            _DObberaOrdEvents_OnRfReportQueryEvent e = new _DObberaOrdEvents_OnRfReportQueryEvent(rowCount, results);
            this.parent.RaiseOnOnRfReportQuery(parent, e);
        }

        public virtual void OnRfDealQuery(int rowCount, string results)
        {
            _DObberaOrdEvents_OnRfDealQueryEvent e = new _DObberaOrdEvents_OnRfDealQueryEvent(rowCount, results);
            this.parent.RaiseOnOnRfDealQuery(parent, e);
        }
    }
    /// <summary>
    /// The multicaster passes the AxObberaOrd, not itself, as sender to each of these handlers.
    /// </summary>
    public delegate void _DObberaOrdEvents_OnDealQueryEventHandler(object sender, _DObberaOrdEvents_OnDealQueryEvent e);
    public delegate void _DObberaOrdEvents_OnLogonSEventHandler(object sender, _DObberaOrdEvents_OnLogonSEvent e);
    public delegate void _DObberaOrdEvents_OnOrdMatFEventHandler(object sender, _DObberaOrdEvents_OnOrdMatFEvent e);
    public delegate void _DObberaOrdEvents_OnOrdResultEventHandler(object sender, _DObberaOrdEvents_OnOrdResultEvent e);
    public delegate void _DObberaOrdEvents_OnOrdRptFEventHandler(object sender, _DObberaOrdEvents_OnOrdRptFEvent e);
    public delegate void _DObberaOrdEvents_OnReportQueryEventHandler(object sender, _DObberaOrdEvents_OnReportQueryEvent e);
    public delegate void _DObberaOrdEvents_OnRfDealQueryEventHandler(object sender, _DObberaOrdEvents_OnRfDealQueryEvent e);
    public delegate void _DObberaOrdEvents_OnRfOrdMatRFEventHandler(object sender, _DObberaOrdEvents_OnRfOrdMatRFEvent e);
    public delegate void _DObberaOrdEvents_OnRfOrdResultEventHandler(object sender, _DObberaOrdEvents_OnRfOrdResultEvent e);
    public delegate void _DObberaOrdEvents_OnRfOrdRptRFEventHandler(object sender, _DObberaOrdEvents_OnRfOrdRptRFEvent e);
    public delegate void _DObberaOrdEvents_OnRfReportQueryEventHandler(object sender, _DObberaOrdEvents_OnRfReportQueryEvent e);
    public delegate void _DObberaOrdEvents_OnUserDefinsFuncResultEventHandler(object sender, _DObberaOrdEvents_OnUserDefinsFuncResultEvent e);
}
