#region Using
using Core.BaseBroker;
using Core.BusinessLogic.Concession;
using Core.GlobalData;
#endregion


namespace Core.PELRATOR
{
    /// <summary>
    /// 主订单状态
    /// </summary>
    public enum MasterOrderState
    {
        /// <summary>
        /// 无
        /// </summary>
        Null,

        /// <summary>
        /// 预下单
        /// </summary>
        PreOrder,

        /// <summary>
        /// 处理中
        /// </summary>
        Washing,


        /// <summary>
        /// 发送中
        /// </summary>
        Sending,

        /// <summary>
        /// 已发送
        /// </summary>
        SendOK,

        /// <summary>
        /// 已被接受
        /// </summary>
        OrderOK,

        /// <summary>
        /// 正在撤单
        /// </summary>
        Cancelling,


        /// <summary>
        /// 改单撤销旧单时在撤单
        /// </summary>
        Modify_Cancelling,


        /// <summary>
        /// 改单撤销旧单后在下新单
        /// </summary>
        Modify_Ordering,


        /// <summary>
        /// 己撤单
        /// </summary>
        Canceled,

        /// <summary>
        /// 已拒绝
        /// </summary>
        Rejected,
        /// <summary>
        /// 部份成交
        /// </summary>
        PartDeal,

        /// <summary>
        /// 全部成交
        /// </summary>
        DealAll,


        /// <summary>
        /// 切换账户
        /// </summary>
        AutoSwitching,
    };
}
