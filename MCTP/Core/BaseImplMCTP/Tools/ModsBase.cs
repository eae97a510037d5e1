/*
 * Keeps a name-sorted collection of IMod parameter entries, each carried through its
 * PersistentString. Entries come from the subclass-supplied CreateNewMod, either on demand in
 * Fetch or when AssignFrom copies another collection. The IMods interface reads entries by index
 * and adds them by name as persistent strings. Load and Save pass the whole collection to registry
 * helpers under a name taken from the concrete type. ModsBase fills in CreateNewMod with TMod's
 * parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using IniTool;
using Microsoft.Win32;

namespace Core.BaseImplMCTP.Tools
{
	/// <summary>
	/// 集合多個參數實體(IMod)的物件
	/// </summary>
	/// <typeparam name="TMod"></typeparam>
	public abstract class ModsBase0<TMod> : IMods, ICloneable
		where TMod : IMod
	{
		/// <summary>
		/// SortedList keeps names unique and ordered, so ModNames and the index used by
		/// GetPersistentString follow sort order, not insertion order.
		/// </summary>
		protected SortedList<string, TMod> Mods_ = new SortedList<string, TMod>();
		public ModsBase0() { }
		public ModsBase0(ModsBase0<TMod> src) { AssignFrom(src); }

		public virtual void AssignFrom(ModsBase0<TMod> src)
		{
			this.Mods_.Clear();
			// i walks src's values in step with src.ModNames, which share the same sorted order,
			// so each name gets its own value; copying through PersistentString gives new entries
			// that share no objects with src.
			int i = 0;
			foreach (string name in src.ModNames)
			{
				TMod Mod = this.CreateNewMod();
                Mod.PersistentString = src.Mods_.Values[i++].PersistentString;
				Mods_.Add(name, Mod);
			}
		}

		public abstract object Clone();

		protected abstract TMod CreateNewMod();

		/// <summary>
		/// 取得之前放進來的Mod的名稱
		/// </summary>
		public IList<String> ModNames { get { return Mods_.Keys; } }

		/// <summary>
		/// 取得集合內Mod的數量
		/// </summary>
		public int Count { get { return Mods_.Count; } }

		/// <summary>
		/// 檢視Mod是否在此集合內
		/// </summary>
		/// <param name="modName"></param>
		/// <returns></returns>
		public bool ContainsModName(String modName) { return Mods_.ContainsKey(modName); }

		/// <summary>
		/// 清除所有內容
		/// </summary>
		public void Clear() { Mods_.Clear(); }

		/// <summary>
		/// 取得指定Mod，若無此Mod則會新增一個
		/// </summary>
		/// <param name="modName"></param>
		/// <returns></returns>
		public TMod Fetch(String modName)
		{
			// A missing name gets a newly created entry added, so Fetch returns a usable entry
			// even for an unknown name.
			TMod Mod;
			if (!Mods_.TryGetValue(modName, out Mod))
				Mods_.Add(modName, Mod = CreateNewMod());
			return Mod;
		}

		/// <summary>
		/// 取得指定Mod，若無此Mod傳回null
		/// </summary>
		/// <param name="modName"></param>
		/// <returns></returns>
		public TMod Get(string modName)
		{
			TMod Mod;
			// default(TMod) is null when TMod is a reference type.
			if (!Mods_.TryGetValue(modName, out Mod)) return default(TMod);
			else return Mod;
		}

        /// <summary>
        /// 移除指定的Mod
        /// </summary>
        /// <param name="modName"></param>
        /// <returns></returns>
        public bool Remove(String modName) { return Mods_.Remove(modName); }

        public virtual void Load(string regKey)
        {
            // Example: regKey "Root" on a class named FooMods loads from "Root\FooMods"; Save
            // instead passes the key and type name separately.
            Tools.LoadRegistry(regKey + "\\" + this.GetType().Name, this);
        }

        public virtual string Save(string regKey)
        {
            return Tools.SaveRegistry(regKey, this.GetType().Name, this);
        }

        void IMods.Add(string modName, string modPersistentString)
        {
            // Going through Fetch makes a duplicate name overwrite the existing entry's string
            // instead of throwing.
            TMod Mod = Fetch(modName);
            Mod.PersistentString = modPersistentString;
        }

        bool IMods.GetPersistentString(int idx, ref string modName, ref string modPersistentString)
        {
            // Example: with three entries, idx 0 to 2 fill both ref arguments; -1 or 3 return
            // false and leave them unchanged.
            if (idx < 0 || Mods_.Count <= idx) 
                return false; // The idx is out of range

            modName = Mods_.Keys[idx];
            modPersistentString = Mods_.Values[idx].PersistentString;

            return true;
        }

        /// <summary>
        /// SDK調整20100505 此SaveModsParam方法將Mod的Registry存取由ModsBase移到使用Mod的TA中,
        /// 以符合SDK參數的規格 (只存到由開發人員傳進來的那一層Registry而已)
        /// 因此!! 實作此method的TA,必須在Dispose裏面呼叫SaveModsParam,
        /// 實作SaveModsParam方法須序列化存取所有TA設定到登錄檔
        /// </summary>
        /// <param name="rk"></param>
        public virtual void SaveModsParams(RegistryKey rk)
        {

        }

        /// <summary>
        /// SDK調整20100505 此SaveModsParam方法將Mod的Registry存取由ModsBase移到使用Mod的TA中,
        /// 以符合SDK參數的規格 (只存到由開發人員傳進來的那一層Registry而已)
        /// 因此!! 實作此method的TA,必須在constructor裏面呼叫LoadModsParam,
        /// 實作LoadModsParam方法須反序列化載入TA設定到登錄檔
        /// </summary>
        /// <param name="rk"></param>
        public virtual void LoadModsParams(RegistryKey rk)
        {

        }
	}

    //實作一個包含CreateNewMod()的Templete
    public abstract class ModsBase<TMod> : ModsBase0<TMod>
    where TMod : IMod, new()
    {
        public ModsBase() { }
        /// <summary>
        /// AssignFrom calls CreateNewMod, which this class overrides, so copies are built with new
        /// TMod().
        /// </summary>
        public ModsBase(ModsBase0<TMod> src) { AssignFrom(src); }

        protected override TMod CreateNewMod()
        {
            return new TMod();
        }
    }
}
