using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Core.Setting.Tools;

namespace Core.Setting.Alarm
{
    public delegate void AlarmMsg(int tradeId, string[] orderAccts, BaseSetting setting, OrderAlarmInfo orderAlarm, AccountAlarmInfo[] accountAlarms, string alarmMessage);

    /// <summary>
    /// Counts orders, quantities and rejections per order group and per account, raises
    /// OnAlarmMsg when a count passes its limit, and refuses orders once the number of alarms
    /// reaches the setting's FuseValue.
    /// </summary>
    public class AlarmManager
    {
        public event AlarmMsg OnAlarmMsg;

        private readonly BaseSetting _setting;
        private readonly Dictionary<string, OrderAlarmInfo> _orderAlarms = new Dictionary<string, OrderAlarmInfo>();
        private readonly Dictionary<string, AccountAlarmInfo> _accountAlarms = new Dictionary<string, AccountAlarmInfo>();
        private readonly BackgroundPlayer _player = new BackgroundPlayer();
        private readonly object _lock = new object();
        private DateTime _countDate = DateTime.Today;

        public AlarmManager(BaseSetting setting)
        {
            _setting = setting;
        }

        private AlarmSetting AlarmSetting => _setting.AlarmSetting;

        public IEnumerable<OrderAlarmInfo> GetCurrentOrderAlarm(IEnumerable<string> orderGroupNames)
        {
            lock (_lock)
                return orderGroupNames.Select(GetOrderAlarm).ToArray();
        }

        public IEnumerable<AccountAlarmInfo> GetCurrentAccountAlarm(IEnumerable<string> accounts)
        {
            lock (_lock)
                return accounts.Select(GetAccountAlarm).ToArray();
        }

        private OrderAlarmInfo GetOrderAlarm(string name)
        {
            OrderAlarmInfo info;
            if (!_orderAlarms.TryGetValue(name, out info))
                _orderAlarms.Add(name, info = new OrderAlarmInfo { OrderGroupName = name });
            return info;
        }

        private AccountAlarmInfo GetAccountAlarm(string account)
        {
            AccountAlarmInfo info;
            if (!_accountAlarms.TryGetValue(account, out info))
                _accountAlarms.Add(account, info = new AccountAlarmInfo { Account = account });
            return info;
        }

        /// <summary>
        /// Counts one order of the group on each account. Returns false when ordering is closed
        /// because the alarms have reached FuseValue.
        /// </summary>
        public bool CheckOrder(int tradeId, string orderGroupName, string[] accounts, int quantity)
        {
            lock (_lock)
            {
                ClearAtMidnight();
                if (IsFused())
                    return false;

                OrderAlarmInfo orderAlarm = GetOrderAlarm(orderGroupName);
                AccountAlarmInfo[] accountAlarms = accounts.Select(GetAccountAlarm).ToArray();
                foreach (AlarmInfo info in accountAlarms.Cast<AlarmInfo>().Append(orderAlarm).Where(i => i.Enable))
                {
                    info.OrderCount++;
                    info.QtyCount += quantity;
                }
                Check(tradeId, accounts, orderAlarm, accountAlarms);
                return !IsFused();
            }
        }

        /// <summary>
        /// Counts one rejected order of the group on the account.
        /// </summary>
        public void UpdateRejectOrder(string orderGroupName, string account)
        {
            lock (_lock)
            {
                ClearAtMidnight();
                OrderAlarmInfo orderAlarm = GetOrderAlarm(orderGroupName);
                AccountAlarmInfo accountAlarm = GetAccountAlarm(account);
                if (orderAlarm.Enable) orderAlarm.RefuseCount++;
                if (accountAlarm.Enable) accountAlarm.RefuseCount++;
                Check(0, new[] { account }, orderAlarm, new[] { accountAlarm });
            }
        }

        private bool IsFused()
        {
            return AlarmSetting.FuseValue > 0 && AlarmSetting.AlarmCount >= AlarmSetting.FuseValue;
        }

        private void Check(int tradeId, string[] accounts, OrderAlarmInfo orderAlarm, AccountAlarmInfo[] accountAlarms)
        {
            List<string> messages = new List<string>();
            string msg = orderAlarm.OverLimit();
            if (msg != null)
                messages.Add($"[{orderAlarm.OrderGroupName}]{msg}");
            foreach (AccountAlarmInfo info in accountAlarms)
            {
                msg = info.OverLimit();
                if (msg != null)
                    messages.Add($"[{info.Account}]{msg}");
            }
            if (messages.Count == 0)
                return;

            AlarmSetting.AlarmCount++;
            string alarmMessage = String.Join(", ", messages);
            if (AlarmSetting.NoticeVoice && !String.IsNullOrEmpty(AlarmSetting.VoicePath))
                _player.Play(AlarmSetting.VoicePath);
            OnAlarmMsg?.Invoke(tradeId, accounts, _setting, orderAlarm, accountAlarms, alarmMessage);
        }

        private void ClearAtMidnight()
        {
            if (_countDate == DateTime.Today)
                return;
            _countDate = DateTime.Today;
            foreach (AlarmInfo info in _orderAlarms.Values.Cast<AlarmInfo>().Concat(_accountAlarms.Values).Where(i => i.MidnightClear))
                info.Clear();
        }

        public void Load(RegistryKey key)
        {
            lock (_lock)
            {
                _countDate = DateTime.TryParse(key.GetValue("CountDate")?.ToString(), out DateTime date) ? date : DateTime.Today;
                using (RegistryKey orderKey = key.CreateSubKey("Order"))
                    foreach (string name in orderKey.GetValueNames())
                        GetOrderAlarm(name).FromString(orderKey.GetValue(name)?.ToString());
                using (RegistryKey accountKey = key.CreateSubKey("Account"))
                    foreach (string name in accountKey.GetValueNames())
                        GetAccountAlarm(name).FromString(accountKey.GetValue(name)?.ToString());
            }
        }

        public void Save(RegistryKey key)
        {
            lock (_lock)
            {
                key.SetValue("CountDate", _countDate.ToString("yyyy-MM-dd"));
                using (RegistryKey orderKey = key.CreateSubKey("Order"))
                    foreach (var pair in _orderAlarms)
                        orderKey.SetValue(pair.Key, pair.Value.ToString());
                using (RegistryKey accountKey = key.CreateSubKey("Account"))
                    foreach (var pair in _accountAlarms)
                        accountKey.SetValue(pair.Key, pair.Value.ToString());
            }
        }
    }
}
