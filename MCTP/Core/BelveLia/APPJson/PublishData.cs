/*
 * Defines the message bodies published for each subscribed app item. The diff bodies share one
 * shape: add and mod hold full row objects, del holds only row idx strings; the two log bodies
 * hold an array of lines. The types carry no logic, so any array left unset stays null.
 */
using Core.MCOrderInterface;
using Core.Strategy;

namespace Core.BelveLia.APPJson
{
    // What is published for each subscribed item: the rows added and changed since the last
    // message and the idx of the rows gone; log items carry only the new lines.

    public class ConnectState_PublishData
    {
        /// <summary>
        /// The quote feeds, always in full.
        /// </summary>
        public ConnectState_ForApp[] quote { get; set; }
        /// <summary>
        /// Broker connections, unlike the quote feeds, follow the add, mod and del split.
        /// </summary>
        public ConnectState_ForApp[] add { get; set; }
        public ConnectState_ForApp[] mod { get; set; }
        public string[] del { get; set; }
    }

    public class RealPosition_PublishData
    {
        public Realposition_ForAPP[] add { get; set; }
        public Realposition_ForAPP[] mod { get; set; }
        public string[] del { get; set; }
    }

    public class WashState_PublishData
    {
        public WashState_ForApp[] add { get; set; }
        public WashState_ForApp[] mod { get; set; }
        public string[] del { get; set; }
    }

    public class OrderState_PublishData
    {
        /// <summary>
        /// Order state and warning orders use the same MasterOrder_DataObject row, so only the
        /// subscribed item tells them apart.
        /// </summary>
        public MasterOrder_DataObject[] add { get; set; }
        public MasterOrder_DataObject[] mod { get; set; }
        public string[] del { get; set; }
    }

    public class WarnOrder_PublishData
    {
        public MasterOrder_DataObject[] add { get; set; }
        public MasterOrder_DataObject[] mod { get; set; }
        public string[] del { get; set; }
    }

    public class Log_PublishData
    {
        /// <summary>
        /// Log bodies have no mod or del list; they carry lines only.
        /// </summary>
        public LogInfo_ForApp[] log { get; set; }
    }

    public class StrategyLog_PublishData
    {
        public StrategyLog_ForAPP[] log { get; set; }
    }

    public class StrategyList_PublishData
    {
        /// <summary>
        /// The strategy bodies reuse the same diff shape, each with its own row type for add and
        /// mod.
        /// </summary>
        public StrategyItem_DataObject[] add { get; set; }
        public StrategyItem_DataObject[] mod { get; set; }
        public string[] del { get; set; }
    }

    public class StrategyPosition_PublishData
    {
        public StrategyPosition_ForApp[] add { get; set; }
        public StrategyPosition_ForApp[] mod { get; set; }
        public string[] del { get; set; }
    }

    public class StrategyKPI_PublishData
    {
        public StrategyKPI_ForApp[] add { get; set; }
        public StrategyKPI_ForApp[] mod { get; set; }
        public string[] del { get; set; }
    }

    public class StrategyMain_PublishData
    {
        public MasterSymbolStrategy_ForAPP[] add { get; set; }
        public MasterSymbolStrategy_ForAPP[] mod { get; set; }
        public string[] del { get; set; }
    }
}
