/*
 * Keeps order settings keyed by MasterSymbol, plus settings for the whole group, and converts them
 * to and from text records separated by '|'. ToString writes one record per setting, then an
 * optional Default# record, then AutoChangeOrder# and OrderNoResponse# records. FromString clears
 * the dictionary and handles each record by its prefix, so the order of records does not matter. A
 * record that fails to parse is skipped by an empty catch, and after parsing DefaultSetting is set
 * to the built-in default if it is still null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Core.Setting.OrderGroupList;


    public class OrderGroup : Dictionary<string, OrderSetting>
    {
        public string GroupName = "";
        public bool UseDefault = false;
        public OrderSetting DefaultSetting = null;
        public int AutoMarketSeconds = 3;
        public bool UseAutoMarket = true;
        public bool UseNoResponse;
        public int NoResponseSeconds = 30;
        /// <summary>
        /// Written to text as its integer value and read back with an int cast.
        /// </summary>
        public EAutoMarketOrderMode AutoMarketOrderMode;

        public static OrderSetting DefaultSettingBuildString
        {
            get
        {
            // Each get builds a new OrderSetting, so a group that changes its default does not
            // change the default of any other group.
            return new OrderSetting("MasterSymbol=主圖代號,SymbolMod=主圖代號,Market=0,MarketOrder=0,LimitOrder=0,StopOrder=2,StopLimitOrder=1,AllowancePoint=0,PreDeal=False,AutoSpliteOrder=0,DayTrade=False,WashStartTime=-1,WashEndTime=-1,MultiplePrice=1,StockMode=0|CleanTime=|");
            }
        }


        public OrderGroup()
        {
        }
        public OrderGroup(string txt)
        {
            FromString(txt);
        }

        public OrderSetting Get(string settingName)
        {
            OrderSetting setting;
            if (this.TryGetValue(settingName, out setting))
                return setting;
            // A missing name gives null and not KeyNotFoundException.
            return null;
        }
        public override string ToString()
        {
            string result = "";
            foreach (var pair in this.Values)
            {
                result += String.Format("{0}|", pair);
            }
            if (this.DefaultSetting != null)
            {
                result += String.Format("Default#{0}#{1}|", this.UseDefault ? "Y" : "N", this.DefaultSetting);
            }
            // The comma after '#' puts the first value at index 1 after Split(','); for example,
            // "AutoChangeOrder#,3,Y,0|".
            result += String.Format("AutoChangeOrder#,{0},{1},{2}|", this.AutoMarketSeconds, this.UseAutoMarket ? "Y" : "N",(int)this.AutoMarketOrderMode);
            result += String.Format("OrderNoResponse#,{0},{1}|", this.NoResponseSeconds, this.UseNoResponse ? "Y" : "N");

            return result;
        }
        public void FromString(string txt)
        {
            // Only the dictionary entries are cleared; the group's fields keep their current
            // values unless a matching record overwrites them.
            this.Clear();

            if (string.IsNullOrEmpty(txt))
                return;

            string[] pairs = txt.Split('|');
            foreach (string settingStr in pairs)
            {
                if (string.IsNullOrWhiteSpace(settingStr))
                    continue;

                if (settingStr.StartsWith("Default#"))
                {
                    try
                    {
                        // For "Default#Y#...", index 8 holds the flag, index 9 the separator and
                        // the setting starts at 10; a record shorter than 10 characters throws in
                        // Substring and is skipped after UseDefault has already been set.
                        this.UseDefault = (settingStr.Length > 8 && settingStr[8] == 'Y') ? true : false;
                        this.DefaultSetting = new OrderSetting(settingStr.Substring(10));
                    }
                    catch
                    {

                    }
                }
                else if (settingStr.StartsWith("AutoChangeOrder#"))
                {
                    try
                    {
                        string[] datas = settingStr.Split(',');
                        // For "AutoChangeOrder#,5,N,1", this gives 5 seconds, auto-market off and
                        // mode 1; when a later part fails, the fields set before it keep their new
                        // values.
                        this.AutoMarketSeconds = int.Parse(datas[1]);
                        this.UseAutoMarket = datas[2] == "Y" ? true : false;
                        this.AutoMarketOrderMode = (EAutoMarketOrderMode)int.Parse(datas[3]);
                    }
                    catch
                    {

                    }

                }
                else if (settingStr.StartsWith("OrderNoResponse#"))
                {
                    try
                    {
                        string[] datas = settingStr.Split(',');
                        this.NoResponseSeconds = int.Parse(datas[1]);
                        this.UseNoResponse = datas[2] == "Y" ? true : false;
                    }
                    catch
                    {

                    }

                }
                else
                {
                    // Text before ":MasterSymbol" is removed, as "A:MasterSymbol=X,..." becomes
                    // "MasterSymbol=X,..."; i > 0 keeps a record that begins with ":MasterSymbol"
                    // whole.
                    int i = settingStr.IndexOf(":MasterSymbol");
                    string txtSetting = (i > 0) ? settingStr.Substring(i + 1) : settingStr;

                    try
                    {
                        OrderSetting setting = new OrderSetting(txtSetting);
                        // Add throws on a MasterSymbol that is already present, and the catch
                        // skips it, so the first record for a symbol wins.
                        this.Add(setting.MasterSymbol, setting);
                    }
                    catch
                    {

                    }
                }
            }

            // UseDefault is forced to false only when no usable Default# record was read.
            if (this.DefaultSetting == null)
            {
                this.DefaultSetting = OrderGroup.DefaultSettingBuildString;
                this.UseDefault = false;
            }
        }
    }
