/*
 * Static helpers for a trading client: settings stored in the current-user registry and INI files
 * (plain, AES-encrypted or XML-serialized), IMods name=value lists moved through the registry or
 * text files, WinForms combo box, grid and popup helpers, packed yyyyMMdd/HHmmss date and time
 * parsing, Black-Scholes prices, Greeks and Newton implied volatility, and weekly option symbol
 * rewriting. The Encrypt/Decrypt pair shares one MD5 and one Rijndael provider, and both sides
 * must be given the same key string. ExchangeMaps is filled by QueryExchangeInfo and read by
 * GetExchangeID, so the file must be loaded first. The BS_* dispatchers route greeksMethod 0, 1
 * and 2 (the PriceModel_* values) to the plain, dividend-yield (q) and futures variants.
 */
namespace Core.BaseImplMCTP.Tools
{
    using Core.BaseBroker;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Serialization;
    using Microsoft.Win32;
    using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
    using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
    using DalraNix;

    /// <summary>
    /// Every member is static; the class keeps shared state only in the three static fields for
    /// hashing, encryption and the exchange map.
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// Turns a key string of any length into a 16-byte digest, which Encrypt and DecryptToBytes
        /// use as both the AES key and the IV.
        /// </summary>
        private static MD5CryptoServiceProvider MD5Provider = new MD5CryptoServiceProvider();
        /// <summary>
        /// Key used by SetRegistryKeyEncryptString, SetRegistryKeyObj and their readers; changing
        /// it means values written earlier no longer decrypt to what was stored.
        /// </summary>
        private const string DefaultEncKey_ = "ENCRYPTION_KEY_PLACEHOLDER";
        /// <summary>
        /// One Rijndael instance with its default block size, mode and padding; each call makes a
        /// fresh encryptor or decryptor from it.
        /// </summary>
        private static RijndaelManaged AESProvider = new RijndaelManaged();
        /// <summary>
        /// Maps a symbol name (second field of a line in the exchange file) to its exchange ID
        /// (first field); it keeps entries across calls and is never cleared.
        /// </summary>
        private static SortedDictionary<string, string> ExchangeMaps = new SortedDictionary<string, string>();
        /// <summary>
        /// Lowest volatility tried: the implied-volatility solvers price at this value to reject
        /// premiums no positive volatility can reach, and also use it as their step tolerance.
        /// </summary>
        public const double IV_Minimum = 0.0001;
        /// <summary>
        /// Returned by NormSINV when p is at or above 0.9999999; far outside any z that NormSCDF
        /// can usefully resolve.
        /// </summary>
        public const double NROMINV_Positive_Infinite = 1E+11;
        /// <summary>
        /// Returned by NormSINV when p is at or below 1E-07.
        /// </summary>
        public const double NROMINV_Negative_Infinite = -1E+11;
        /// <summary>
        /// Returned by NormSINV when Newton's method has not converged after 100 steps.
        /// </summary>
        public const double NROMINV_Overflow = -2E+11;
        /// <summary>
        /// The three PriceModel values are the greeksMethod codes that the BS_* dispatchers switch
        /// on.
        /// </summary>
        public const int PriceModel_BS = 0;
        public const int PriceModel_BSQ = 1;
        public const int PriceModel_BSFut = 2;

        /// <summary>
        /// Used by TaskbarRect to find the shell tray window by its class name.
        /// </summary>
        [DllImport("user32.dll", EntryPoint="FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Fills the RECT with the window's screen coordinates; returns false on failure.
        /// </summary>
        [DllImport("user32.dll", EntryPoint="GetWindowRect")]
        public static extern bool GetWindowRect(IntPtr hwnd, out RECT lpRect);
        [DllImport("user32.dll", EntryPoint="GetForegroundWindow")]
        public static extern IntPtr GetForegroundWindow();
        /// <summary>
        /// Returns the integer under section/key in the INI file, or def when it is missing.
        /// </summary>
        [DllImport("kernel32", EntryPoint="GetPrivateProfileInt")]
        public static extern int GetPrivateProfileInt(string section, string key, int def, string filePath);
        /// <summary>
        /// Copies at most size characters into retVal and returns the count copied, so zero means
        /// nothing was found and def was empty.
        /// </summary>
        [DllImport("kernel32", EntryPoint="GetPrivateProfileString")]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Appends account keys from both the Future and Stock subkeys: first one AccKey for each
        /// value name under AccList, then every name found in the OrderAccount text. The list is
        /// not cleared and duplicates are not removed.
        /// </summary>
        public static void GetRegAccList(string strCommonRegKey, ref List<string> namesList)
        {
            foreach (string category in new string[] { "Future", "Stock" })
            {
                // Value names under AccList are account records; each is resolved through
                // AccRec.FetchAccRec and only its AccKey is kept.
                string name = strCommonRegKey + @"\" + category + @"\AccList";
                RegistryKey key = Registry.CurrentUser.OpenSubKey(name);
                if (key != null)
                {
                    string[] valueNames = key.GetValueNames();
                    namesList.AddRange(from s in valueNames select AccRec.FetchAccRec(s).AccKey);
                    key.Close();
                }
                // OrderAccount lives directly on the category key, one level above AccList.
                name = strCommonRegKey + @"\" + category;
                key = Registry.CurrentUser.OpenSubKey(name);
                if (key != null)
                {
                    object orderAccount = key.GetValue("OrderAccount");
                    if (orderAccount != null)
                    {
                        // OrderAccount holds entries like "A1[x]B2[y]": splitting on ']' gives
                        // "A1[x", "B2[y" and "", and only pieces with exactly one '[' add their
                        // prefix, so this adds A1 and B2 and skips the trailing empty piece.
                        foreach (string entry in orderAccount.ToString().Split(']'))
                        {
                            string[] parts = entry.Split('[');
                            if (parts.Length == 2)
                            {
                                namesList.Add(parts[0]);
                            }
                        }
                    }
                    key.Close();
                }
            }
        }
        public static bool GetRegistryKeyEncryptString(RegistryKey rk, string name, ref string result)
        {
            return GetRegistryKeyEncryptString(rk, name, DefaultEncKey_, ref result);
        }
        /// <summary>
        /// Returns false only when the value is absent, leaving result untouched; the stored value
        /// must be binary (byte[]), otherwise the cast throws.
        /// </summary>
        public static bool GetRegistryKeyEncryptString(RegistryKey rk, string name, string key, ref string result)
        {
            object value = rk.GetValue(name);
            if (value == null)
            {
                return false;
            }
            // Decryption errors propagate to the caller; only an absent value is reported through
            // the return value.
            result = DecryptToString((byte[])value, key);
            return true;
        }
        public static bool GetRegistryKeyValue(RegistryKey rk, string name, ref string result)
        {
            // Any stored kind is accepted and turned into text with ToString, so a DWORD 5 reads
            // back as "5".
            object value = rk.GetValue(name);
            if (value == null)
            {
                return false;
            }
            result = value.ToString();
            return true;
        }
        /// <summary>
        /// Works for both DWORD and numeric string values because it goes through the text form; a
        /// missing value leaves result unchanged, while unparsable text returns false with result
        /// set to 0 by TryParse.
        /// </summary>
        public static bool GetRegistryKeyValue(RegistryKey rk, string name, ref int result)
        {
            string s = string.Empty;
            return (GetRegistryKeyValue(rk, name, ref s) && int.TryParse(s, out result));
        }
        public static bool GetRegistryKeyValue(RegistryKey rk, string name, ref bool result)
        {
            string str = string.Empty;
            if (!GetRegistryKeyValue(rk, name, ref str))
            {
                return false;
            }
            // True only when the text starts with '1': "1" and "10" give true, "0", "true" and ""
            // give false, and the method still returns true because the value exists.
            // SetRegistryKeyValue(bool) writes 1 or 0, which this reads back.
            result = (!string.IsNullOrEmpty(str) && (str[0] == '1'));
            return true;
        }
        /// <summary>
        /// Reverses SetRegistryKeyObj: decrypts with the default key when asked, then
        /// XML-deserializes; a missing value or any deserialization error gives default(TObj), so
        /// the two cases look the same to the caller.
        /// </summary>
        public static TObj GetRegistryKeyObj<TObj>(RegistryKey rk, string name, bool decrypt)
        {
            object value = rk.GetValue(name);
            if (value == null)
            {
                return default(TObj);
            }
            return DeSerializeImpl<TObj>(decrypt ? DecryptToBytes((byte[])value, DefaultEncKey_) : (byte[])value);
        }
        /// <summary>
        /// Replaces the contents of mods with every value under regKey as a name/string pair, then
        /// lets mods read its own extra parameters from the same open key. All exceptions are
        /// swallowed.
        /// </summary>
        public static void LoadRegistry(string regKey, IMods mods)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(regKey);
                if (key == null)
                {
                    // A missing key leaves mods as it was, which is different from an existing but
                    // empty key, where mods is cleared.
                    return;
                }
                mods.Clear();
                string value = string.Empty;
                foreach (string name in key.GetValueNames())
                {
                    if (GetRegistryKeyValue(key, name, ref value))
                    {
                        mods.Add(name, value);
                    }
                }
                // Must run before Close, since it receives the open key.
                mods.LoadModsParams(key);
                key.Close();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Rewrites subKey from scratch so names removed from mods don't linger: deletes the whole
        /// subtree, recreates it, writes each persistent pair as a string, then lets mods add its
        /// own parameters. Returns an empty string on success or a message naming subKey on
        /// failure.
        /// </summary>
        public static string SaveRegistry(string regKey, string subKey, IMods mods)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser;
                key = key.OpenSubKey(regKey, true);
                if (key != null)
                {
                    try
                    {
                        // Throws when the subkey does not exist yet; that is ignored so a first
                        // save still works.
                        key.DeleteSubKeyTree(subKey);
                    }
                    catch
                    {
                    }
                    key.Close();
                }
                string errmsg;
                key = CreateSubKey(regKey + @"\" + subKey, out errmsg);
                if (key == null)
                {
                    return string.Format("Cannot save {0}: {1}", subKey, errmsg);
                }
                int index = 0;
                string name = string.Empty;
                string value = string.Empty;
                // mods hands out pairs by index 0, 1, 2… until it returns false; the
                // post-increment moves to the next index even when a pair is skipped.
                while (mods.GetPersistentString(index++, ref name, ref value))
                {
                    // A null name or value skips only that pair, not the rest of the enumeration.
                    if ((name != null) && (value != null))
                    {
                        SetRegistryKeyValue(key, name, value);
                    }
                }
                // Runs after the plain values, so anything mods writes here with a name already
                // used replaces that value.
                mods.SaveModsParams(key);
                key.Close();
                return string.Empty;
            }
            catch (Exception exception)
            {
                return string.Format("Cannot save {0}: {1}", subKey, exception.Message);
            }
        }
        /// <summary>
        /// Loads mods from a text file whose first line must equal modTitle and whose other lines
        /// are name=value. It keeps prompting until a file imports, the user cancels the file
        /// dialog, or the user cancels the error box. Returns true only when a file was imported.
        /// </summary>
        public static bool ImportMods(IMods mods, string modTitle)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.CheckFileExists = true;
            dialog.Title = string.Format("請選擇要匯入 [{0}] 的檔案", modTitle);
            bool imported = false;
            string error = null;
            while (true)
            {
                // An error from the previous round is shown first; OK offers the file dialog
                // again, Cancel ends without importing.
                if (!string.IsNullOrEmpty(error))
                {
                    if (MessageBox.Show(error, string.Format("[{0}] 匯入失敗", modTitle), MessageBoxButtons.OKCancel) != DialogResult.OK)
                    {
                        break;
                    }
                    error = null;
                }
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    break;
                }
                try
                {
                    Stream stream = dialog.OpenFile();
                    // The whole file is read in one buffer; its length is cast to int.
                    int length = (int)stream.Length;
                    byte[] buffer = new byte[length];
                    stream.Read(buffer, 0, length);
                    stream.Dispose();
                    // Encoding.Default matches ExportMods, so exported files read back with the
                    // same characters.
                    string line = Encoding.Default.GetString(buffer);
                    // Splitting on both '\n' and '\r' makes a CRLF file produce empty entries
                    // between lines, e.g. "T\r\nA=1" gives "T", "", "A=1"; the loop below skips
                    // the empty ones.
                    string[] lines = line.Split(new char[] { '\n', '\r' });
                    // A wrong header sets an error and loops back, so the user can pick another
                    // file while mods stays untouched.
                    if (lines[0] != modTitle)
                    {
                        error = string.Format("匯入檔:\n\n{0}\n\n格式錯誤!", dialog.FileName);
                        continue;
                    }
                    // mods is cleared only after the header check passes, so a rejected file keeps
                    // the previous contents.
                    mods.Clear();
                    for (int i = 1; i < lines.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(line = lines[i]))
                        {
                            int pos = line.IndexOf('=');
                            // Splits on the first '='. A line starting with '=' (pos 0) or lacking
                            // '=' is skipped, and a value may contain more '=' signs, e.g. "K=a=b"
                            // adds K with "a=b".
                            if (pos > 0)
                            {
                                mods.Add(line.Substring(0, pos), line.Substring(pos + 1));
                            }
                        }
                    }
                    imported = true;
                }
                catch (Exception exception)
                {
                    error = string.Format("匯入檔開啟失敗:\n\n{0}\n\n{1}", dialog.FileName, exception.Message);
                    continue;
                }
                // Reached only after a successful import; both failure paths use continue to show
                // their error.
                break;
            }
            dialog.Dispose();
            return imported;
        }
        /// <summary>
        /// Writes modTitle and then one "\nname=value" line for each persistent pair, the format
        /// ImportMods reads. Errors are shown with a choice to pick another file or give up;
        /// nothing is returned.
        /// </summary>
        public static void ExportMods(IMods mods, string modTitle)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = string.Format("請選擇要匯出 [{0}] 的檔案", modTitle);
            dialog.OverwritePrompt = true;
            string error = null;
            while (true)
            {
                if (!string.IsNullOrEmpty(error))
                {
                    if (MessageBox.Show(error, string.Format("[{0}] 匯出失敗", modTitle), MessageBoxButtons.OKCancel) != DialogResult.OK)
                    {
                        break;
                    }
                    error = null;
                }
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    break;
                }
                try
                {
                    Stream stream = dialog.OpenFile();
                    string content = modTitle;
                    string name = string.Empty;
                    string value = string.Empty;
                    int index = 0;
                    // Unlike SaveRegistry, null names and values are not skipped: string.Format
                    // renders them as empty text.
                    while (mods.GetPersistentString(index, ref name, ref value))
                    {
                        content += string.Format("\n{0}={1}", name, value);
                        index++;
                    }
                    // Encoding.Default keeps the bytes compatible with ImportMods.
                    byte[] bytes = Encoding.Default.GetBytes(content);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Dispose();
                }
                catch (Exception exception)
                {
                    error = string.Format("匯出檔開啟失敗:\n\n{0}\n\n{1}", dialog.FileName, exception.Message);
                    continue;
                }
                break;
            }
            dialog.Dispose();
        }
        public static int GetIniKeyValue(string strSection, string strKey, int iDefault, string strFilePath)
        {
            return GetPrivateProfileInt(strSection, strKey, iDefault, strFilePath);
        }
        /// <summary>
        /// The buffer holds 255 characters, so longer values come back cut off. An empty value
        /// present in the file copies zero characters and yields strDefault.
        /// </summary>
        public static string GetIniKeyValue(string strSection, string strKey, string strDefault, string strFilePath)
        {
            StringBuilder retVal = new StringBuilder(0xff);
            if (GetPrivateProfileString(strSection, strKey, strDefault, retVal, 0xff, strFilePath) > 0)
            {
                return retVal.ToString();
            }
            return strDefault;
        }
        public static double GetIniKeyValue(string strSection, string strKey, double dDefault, string strFilePath)
        {
            StringBuilder retVal = new StringBuilder(0xff);
            double result;
            // The default is also handed to the API as text, but parsing only runs when characters
            // were copied; text that double.Parse rejects (under the current culture) falls back
            // to dDefault.
            if (GetPrivateProfileString(strSection, strKey, dDefault.ToString(), retVal, 0xff, strFilePath) > 0)
            {
                try
                {
                    result = double.Parse(retVal.ToString());
                }
                catch
                {
                    result = dDefault;
                }
            }
            else
            {
                return dDefault;
            }
            return result;
        }
        [DllImport("kernel32", EntryPoint="WritePrivateProfileString")]
        public static extern long WritePrivateProfileString(string strSection, string strkey, string strValue, string strFilePath);

        [DllImport("user32.dll", EntryPoint="SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hwnd);

        /// <summary>
        /// Splits a price into three display strings: whole part, fractional numerator, and
        /// denominator. An empty, unparsable or zero pri gives three nulls. With den 1 and jump 1,
        /// the price text goes unchanged into p1 with p3 "1".
        /// </summary>
        public static void AssignPrice123(string pri, double origpri, out string p1, out string p2, out string p3, int den, double jump)
        {
            double price;
            double.TryParse(pri, out price);
            if (string.IsNullOrEmpty(pri) || (price == 0.0))
            {
                p3 = null;
                p1 = p2 = null;
                return;
            }
            // Fractional display uses origpri, not the pri text. For example origpri 101.34375,
            // den 32, jump 0.5 gives fraction 11.0, which is a multiple of 0.5, so p1 "101", p2
            // "11", p3 "32".
            if ((den > 1) || (jump != 1.0))
            {
                // The int cast truncates toward zero, and the fraction below is taken against
                // Math.Truncate, so both parts keep the sign of a negative price.
                p1 = ((int)origpri).ToString();
                double fraction = (origpri - Math.Truncate(origpri)) * den;
                if ((fraction % jump) == 0.0)
                {
                    p2 = fraction.ToString();
                }
                else
                {
                    // Snaps to the nearest multiple of jump: a fraction of 11.2 with jump 0.5
                    // gives Round(22.4)=22, times 0.5 = 11.
                    p2 = (Math.Round(fraction / jump, 0) * jump).ToString();
                }
                p3 = den.ToString();
                return;
            }
            p1 = pri;
            p2 = string.Empty;
            p3 = "1";
        }

        public static string ParseRFSymbol(string symbol)
        {
            return null;
        }

        /// <summary>
        /// Finds the combo item whose ToString equals the text of curobj and returns the item
        /// itself, so callers can replace a raw string with the real object. It looks in the cell's
        /// own items when there are any, and otherwise in the column's items.
        /// </summary>
        public static object dgvComboBoxColumn_ItemsFind(DataGridViewComboBoxColumn col, DataGridViewComboBoxCell cbcell, object curobj)
        {
            if (curobj == null)
            {
                return null;
            }
            DataGridViewComboBoxCell.ObjectCollection items = (cbcell != null) ? cbcell.Items : col.Items;
            // A cell that has no item list of its own falls back to the column's list.
            if (items.Count <= 0)
            {
                items = col.Items;
            }
            string text = curobj.ToString();
            foreach (object item in items)
            {
                if (item.ToString() == text)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Handles a combo column rejecting a cell value that isn't one of its items: the value is
        /// replaced by a matching item with the same text, or, if there is none and autoAddItem is
        /// set, added to the column's items so the grid accepts it. A negative rowIndex (the
        /// header) is ignored.
        /// </summary>
        public static void dgvComboBoxColumn_DataError(DataGridView dgv, int rowIndex, DataGridViewComboBoxColumn col, bool autoAddItem)
        {
            if (rowIndex >= 0)
            {
                DataGridViewCell cell = dgv.Rows[rowIndex].Cells[col.Index];
                object curobj = cell.Value;
                if (curobj != null)
                {
                    object found = dgvComboBoxColumn_ItemsFind(col, cell as DataGridViewComboBoxCell, curobj);
                    if (found != null)
                    {
                        cell.Value = found;
                    }
                    else if (autoAddItem)
                    {
                        col.Items.Add(curobj);
                    }
                }
            }
        }

        /// <summary>
        /// With event args, checks just the row being edited; with null args, rechecks every row
        /// from the last back to the first using the stored cell values. A cell is in error when
        /// its value is neither null nor of neededType, and gets the "not found" header text as its
        /// error.
        /// </summary>
        public static void dgvComboBoxColumn_CellValidating(DataGridView dgv, DataGridViewCellValidatingEventArgs e, DataGridViewComboBoxColumn col, Type neededType)
        {
            int index;
            // With null args the scan starts at the last row, including the new-row placeholder
            // when the grid shows one.
            if (e == null)
            {
                index = dgv.Rows.Count - 1;
                if (index < 0)
                {
                    return;
                }
            }
            else
            {
                index = e.RowIndex;
                DataGridViewCell cell = dgv.Rows[index].Cells[col.Index];
                // The typed text only counts as valid once it maps to an item of neededType; a
                // match of another type falls through to the check below.
                object found = dgvComboBoxColumn_ItemsFind(col, cell as DataGridViewComboBoxCell, e.FormattedValue);
                if ((found != null) && neededType.IsInstanceOfType(found))
                {
                    cell.ErrorText = null;
                    return;
                }
            }
            do
            {
                DataGridViewCell rowCell = dgv.Rows[index].Cells[col.Index];
                // During editing the formatted value is the text being typed, so any non-null
                // string fails when neededType isn't string.
                object value = (e == null) ? rowCell.Value : e.FormattedValue;
                if ((value == null) || neededType.IsInstanceOfType(value))
                {
                    rowCell.ErrorText = null;
                }
                else
                {
                    rowCell.ErrorText = "找不到" + col.HeaderText;
                }
                // Event-driven validation stops after the edited row.
                if (e != null)
                {
                    return;
                }
                index--;
            }
            while (index >= 0);
        }

        /// <summary>
        /// Cuts orig into fixed-width fields, where each width counts characters above '\x0080' as
        /// two columns, and trims each field. For "AB中文CD" with widths {3,4} the result is "AB中"
        /// and "文CD". A wide character in the last column of a field is still taken whole. Input
        /// that runs out leaves the remaining fields empty, but the array always has lens.Length
        /// entries.
        /// </summary>
        public static string[] StringSplit(string orig, int[] lens)
        {
            string[] strArray = new string[lens.Length];
            int index = 0;
            int count = 0;
            foreach (int len in lens)
            {
                string str = string.Empty;
                for (int i = 0; i < len; i++)
                {
                    if (index >= orig.Length)
                    {
                        break;
                    }
                    char ch = orig[index++];
                    str = str + ch.ToString();
                    // The extra increment charges a wide character a second column.
                    if (ch > '\x0080')
                    {
                        i++;
                    }
                }
                strArray[count++] = str.Trim();
            }
            return strArray;
        }
        /// <summary>
        /// Screen rectangle of the taskbar. When the tray window can't be found or measured, it is
        /// assumed to be a 20-pixel strip along the bottom of the primary monitor.
        /// </summary>
        public static RECT TaskbarRect
        {
            get
            {
                Size size = SystemInformation.PrimaryMonitorSize;
                IntPtr hwnd = FindWindow("Shell_TrayWnd", null);
                RECT lpRect;
                if (!((hwnd != IntPtr.Zero) && GetWindowRect(hwnd, out lpRect)))
                {
                    lpRect.Left = 0;
                    lpRect.Top = size.Height - 20;
                    lpRect.Right = size.Width;
                    lpRect.Bottom = size.Height;
                }
                return lpRect;
            }
        }
        /// <summary>
        /// Returns the enum member's DescriptionAttribute text, or its name when it has none. The
        /// value must be a single named member, since its ToString text is used to look up the
        /// field.
        /// </summary>
        public static string GetDescription(Enum value)
        {
            string name = value.ToString();
            DescriptionAttribute[] customAttributes = (DescriptionAttribute[])value.GetType().GetField(name).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (customAttributes.Length == 0)
            {
                return name;
            }
            return customAttributes[0].Description;
        }
        /// <summary>
        /// Tells whether an order of this execution type and side opens a position. EntryL,
        /// EntryL_ExitS, NetPosition and Release are always entries; COIL and COIS count only when
        /// buying; EntryS counts only when selling. Any other type returns false.
        /// </summary>
        public static bool IsETypeEntry(OrderEType etype, OrderSide side)
        {
            switch (etype)
            {
                case OrderEType.OrderEType_EntryL:
                    return true;

                case OrderEType.OrderEType_COIL:
                case OrderEType.OrderEType_COIS:
                    return (side == OrderSide.Buy);

                case OrderEType.OrderEType_EntryS:
                    return (side == OrderSide.Sell);

                case OrderEType.OrderEType_EntryL_ExitS:
                case OrderEType.OrderEType_NetPosition:
                case OrderEType.OrderEType_Release:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Counterpart of IsETypeEntry for closing. ExitS and every OpenClear variant are always
        /// exits; COIL and COIS count when selling; EntryS counts when buying, so EntryS is an
        /// entry on a sell and an exit on a buy. Any other type returns false.
        /// </summary>
        public static bool IsETypeExit(OrderEType etype, OrderSide side)
        {
            switch (etype)
            {
                case OrderEType.OrderEType_ExitS:
                    return true;

                case OrderEType.OrderEType_COIL:
                case OrderEType.OrderEType_COIS:
                    return (side == OrderSide.Sell);

                case OrderEType.OrderEType_EntryS:
                    return (side == OrderSide.Buy);

                case OrderEType.OrderEType_OpenClear:
                case OrderEType.OrderEType_OpenClear2:
                case OrderEType.OrderEType_OpenClear3:
                case OrderEType.OrderEType_OpenClear_Eq:
                case OrderEType.OrderEType_OpenClear2_Eq:
                case OrderEType.OrderEType_OpenClear3_Eq:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Binary search with the List&lt;T&gt;.BinarySearch convention: the index of a match,
        /// otherwise the bitwise complement of the insertion point. A null collection gives -1, the
        /// same value as "insert at 0".
        /// </summary>
        public static int BinarySearch<T>(IList<T> sortedCollection, T value) where T: IComparable<T>
        {
            int comparison;
            if (sortedCollection == null)
            {
                return -1;
            }
            int low = 0;
            int high = sortedCollection.Count - 1;
            int mid = 0;
            while (high >= low)
            {
                mid = (low + high) / 2;
                T other = sortedCollection[mid];
                // Two nulls count as equal; a null element compared with a non-null value would
                // call CompareTo on null and throw.
                if ((value == null) && (other == null))
                {
                    return mid;
                }
                if ((comparison = other.CompareTo(value)) == 0)
                {
                    return mid;
                }
                if (comparison > 0)
                {
                    high = mid - 1;
                }
                else
                {
                    low = mid + 1;
                }
            }
            // Example: searching 4 in [1,3,5] ends with low 2 and returns ~2 = -3; the caller gets
            // the insertion point back with ~result.
            return ~low;
        }

        /// <summary>
        /// Asks again until the text is non-blank, free of the reserved characters, and not a
        /// duplicate. A duplicate can instead select the existing item or cancel, both of which
        /// return null, as does cancelling the input box.
        /// </summary>
        public static string AddComboBoxItem(ComboBox target, string caption, string prompt, bool autoAdd)
        {
            string text = string.Empty;
            while (true)
            {
                // A new input box each round; the using block disposes it before the text is
                // checked, so a retry opens a fresh dialog.
                using (Core.Setting.InputBox inputBox = new Core.Setting.InputBox(caption, prompt))
                {
                    // The typed text arrives through the OnOK event rather than a property read
                    // after ShowDialog.
                    inputBox.OnOK += input => text = input;
                    if (inputBox.ShowDialog() != DialogResult.OK)
                        return null;
                }
                // Trimming first means all-space input counts as blank and stored items carry no
                // outer spaces.
                text = text.Trim();
                if (string.IsNullOrEmpty(text))
                {
                    MessageBox.Show(prompt + "不可為空白", caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else if (text.IndexOfAny(new char[] { '-', '%', '#', '$', ',', '[', ']', ';', '/' }) >= 0)
                {
                    MessageBox.Show(prompt + "不可包含「- % # $ , [ ] ; /」這些字元!", caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    int index = -1;
                    bool retry = false;
                    // The duplicate check uses string CompareTo, which is case-sensitive, so "abc"
                    // and "ABC" are both allowed.
                    foreach (object item in target.Items)
                    {
                        index++;
                        if (item.ToString().CompareTo(text) == 0)
                        {
                            // Yes selects the existing item, No asks for input again, and Cancel
                            // or closing the box abandons the add; the first and last of these
                            // return null.
                            switch (MessageBox.Show(string.Format("{0} {1}\n\n已存在!!\n\n[Yes] = 切換到此\n[No] = 重新輸入\n[Calcel] = 取消新增", prompt, text), caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                            {
                                case DialogResult.Yes:
                                    target.SelectedIndex = index;
                                    return null;

                                case DialogResult.No:
                                    retry = true;
                                    break;

                                default:
                                    return null;
                            }
                            // Stops scanning once the single duplicate has been handled.
                            break;
                        }
                    }
                    // Leaves the outer loop only when the text passed every check with no
                    // duplicate; a No answer goes round again.
                    if (!retry)
                    {
                        break;
                    }
                }
            }
            // Without autoAdd the caller gets the accepted text and must add it itself.
            if (autoAdd)
            {
                int added = target.Items.Add(text);
                target.SelectedIndex = added;
            }
            return text;
        }

        /// <summary>
        /// Asks for confirmation (No is the default), removes the selected item and returns it, or
        /// null when nothing is selected or the user declines. The new selection keeps the same
        /// index so the next item takes its place, or moves to the previous item when the last one
        /// is removed.
        /// </summary>
        public static object DelComboBoxItem(ComboBox target, string caption, string prompt)
        {
            object selectedItem = target.SelectedItem;
            if (selectedItem == null)
            {
                return null;
            }
            if (MessageBox.Show(string.Format("您確定要刪除嗎?\n\n{0}\n{1}", prompt, target.Text), caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return null;
            }
            int selectedIndex = target.SelectedIndex;
            int count = target.Items.Count;
            int newIndex;
            // With only one item, the selection is cleared before removal so nothing is left
            // pointing at the removed entry.
            if (count <= 1)
            {
                target.SelectedIndex = newIndex = -1;
            }
            else if ((newIndex = count - 2) > selectedIndex)
            {
                newIndex = selectedIndex;
            }
            target.Items.RemoveAt(selectedIndex);
            if (newIndex >= 0)
            {
                target.SelectedIndex = newIndex;
            }
            return selectedItem;
        }
        /// <summary>
        /// Pulls a mod name out of symbolKey: the text between the first cspl and the next one (or
        /// to the end) becomes modName, that whole segment is removed, and a '.' is inserted at the
        /// cut unless one is already there. Returns the index just after the inserted dot, or -1
        /// when cspl is absent. For example "TXF|ModA|1" with '|' gives modName "ModA", symbolKey
        /// "TXF.1" and 4.
        /// </summary>
        public static int GetModName(ref string symbolKey, ref string modName, char cspl)
        {
            int index = symbolKey.IndexOf(cspl);
            if (index < 0)
            {
                return index;
            }
            int end = symbolKey.IndexOf(cspl, index + 1);
            if (end > 0)
            {
                modName = symbolKey.Substring(index + 1, (end - index) - 1).Trim();
                symbolKey = symbolKey.Remove(index, (end - index) + 1);
            }
            else
            {
                modName = symbolKey.Substring(index + 1).Trim();
                // Without a closing delimiter everything after the first one is the mod name:
                // "TXF|ModA" leaves "TXF" before the dot is added.
                symbolKey = symbolKey.Remove(index);
            }
            // A delimiter at index 0 gets no dot; the characters before index are untouched by the
            // removal, so symbolKey[index-1] always exists.
            if ((index > 0) && (symbolKey[index - 1] != '.'))
            {
                // Post-increment: the dot goes in at index and the returned position points past
                // it.
                symbolKey = symbolKey.Insert(index++, ".");
            }
            return index;
        }

        /// <summary>
        /// Splits a trailing signed integer off modName at the first '+' or '-': "ModA+3" gives 3
        /// and "ModA-2" gives -2, each leaving "ModA". No sign, or a sign at position 0, gives 0
        /// with modName unchanged.
        /// </summary>
        public static int GetModExtInt(ref string modName)
        {
            int index = modName.IndexOfAny(new char[] { '+', '-' });
            if (index <= 0)
            {
                return 0;
            }
            int result = 0;
            // When the suffix isn't a number, TryParse leaves 0 but modName is still cut at the
            // sign. "Mod-A+3" splits at the '-', fails to parse "A+3" and leaves "Mod" with 0.
            if (int.TryParse(modName.Substring(index + 1).Trim(), out result) && (modName[index] == '-'))
            {
                result = -result;
            }
            modName = modName.Substring(0, index).Trim();
            return result;
        }
        /// <summary>
        /// Takes "assembly#TypeName" and returns one of three kinds of object: the loaded Assembly
        /// when there is no type part, a new instance when the type part is present, or an error
        /// string on any failure. Callers must check the runtime type of the result.
        /// </summary>
        public static object CreateAssemblyObject(string modName)
        {
            int index = modName.IndexOf('#');
            // A '#' at position 0 doesn't count as a separator, so the whole text is used as the
            // assembly name.
            string assemblyString = (index > 0) ? modName.Substring(0, index) : modName;
            Assembly assembly;
            try
            {
                // Names ending in ".dll" (any case) are loaded as file paths, with relative paths
                // resolved against the current directory; anything else is loaded by assembly
                // display name.
                if (Path.GetExtension(assemblyString).ToLower() == ".dll")
                {
                    assembly = Assembly.LoadFrom(assemblyString);
                }
                else
                {
                    assembly = Assembly.Load(new AssemblyName(assemblyString));
                }
            }
            catch (Exception loadException)
            {
                return ("Load assembly fail: " + assemblyString + "\n" + loadException.Message);
            }
            if (assembly == null)
            {
                return ("Load assembly fail: " + assemblyString);
            }
            if (index <= 0)
            {
                return assembly;
            }
            string name = modName.Substring(index + 1);
            try
            {
                // CreateInstance needs the full type name and a public parameterless constructor;
                // an unknown type returns null and ends up at the "Cannot create object" message.
                object instance = assembly.CreateInstance(name);
                if (instance != null)
                {
                    return instance;
                }
            }
            catch (Exception exception)
            {
                // An exception thrown by the constructor reaches here wrapped one level deep, so
                // the inner exception holds the real message.
                if (exception.InnerException != null)
                {
                    exception = exception.InnerException;
                }
                return ("asmb->CreateInstance fail: " + name + "\r\nMsg=" + exception.Message + "\r\n" + exception.GetSimplifiedStackTrace().ToString());
            }
            return ("Cannot create object: " + name);
        }
        public static byte[] Encrypt(byte[] dataBytes, string key)
        {
            // The MD5 digest of the key's ASCII bytes is both key and IV, so a given key and
            // plaintext always produce the same ciphertext; characters outside ASCII in the key
            // become '?' before hashing.
            byte[] rgbKey = MD5Provider.ComputeHash(Encoding.ASCII.GetBytes(key));
            return AESProvider.CreateEncryptor(rgbKey, rgbKey).TransformFinalBlock(dataBytes, 0, dataBytes.Length);
        }
        public static byte[] DecryptToBytes(byte[] encBytes, string key)
        {
            // Empty input comes back as the same empty array without reaching the decryptor, so an
            // empty stored value reads back as empty text.
            if (encBytes.Length == 0)
            {
                return encBytes;
            }
            byte[] rgbKey = MD5Provider.ComputeHash(Encoding.ASCII.GetBytes(key));
            // A different key than the one used to encrypt usually fails the padding check and
            // throws, and that exception is not caught here.
            return AESProvider.CreateDecryptor(rgbKey, rgbKey).TransformFinalBlock(encBytes, 0, encBytes.Length);
        }
        public static byte[] Encrypt(string dataString, string key)
        {
            // Encoding.Default here and in DecryptToString must match for text to round-trip.
            return Encrypt(Encoding.Default.GetBytes(dataString), key);
        }
        public static string DecryptToString(byte[] encBytes, string key)
        {
            byte[] buffer = DecryptToBytes(encBytes, key);
            if (buffer == null)
            {
                return null;
            }
            return Encoding.Default.GetString(buffer);
        }
        /// <summary>
        /// Reads XML produced by SerializeImpl, detecting the encoding from the bytes. Documents
        /// with a DTD are refused, and any failure, including a null array, returns default(TObj).
        /// </summary>
        public static TObj DeSerializeImpl<TObj>(byte[] Stream)
        {
            try
            {
                XmlTextReader reader = new XmlTextReader(new MemoryStream(Stream));
                reader.DtdProcessing = DtdProcessing.Prohibit;
                XmlSerializer serializer = new XmlSerializer(typeof(TObj));
                return (TObj)serializer.Deserialize(reader);
            }
            catch
            {
            }
            return default(TObj);
        }
        /// <summary>
        /// Serializes to UTF-16 XML bytes that DeSerializeImpl reads back; a null object gives
        /// null.
        /// </summary>
        public static byte[] SerializeImpl<TObj>(TObj Val)
        {
            if (Val != null)
            {
                MemoryStream w = new MemoryStream();
                XmlTextWriter writer = new XmlTextWriter(w, Encoding.Unicode);
                XmlSerializer serializer = new XmlSerializer(typeof(TObj));
                serializer.Serialize(writer, Val);
                writer.Flush();
                return w.ToArray();
            }
            return null;
        }
        public static bool SetIniKeyValue(string strSection, string strkey, int iValue, string strFilePath)
        {
            return SetIniKeyValue(strSection, strkey, iValue.ToString(), strFilePath);
        }
        public static bool SetIniKeyValue(string strSection, string strkey, double dValue, string strFilePath)
        {
            return SetIniKeyValue(strSection, strkey, dValue.ToString(), strFilePath);
        }
        /// <summary>
        /// Writes through WritePrivateProfileString; the int and double overloads convert with
        /// ToString under the current culture, which GetIniKeyValue(double) parses with the same
        /// culture.
        /// </summary>
        public static bool SetIniKeyValue(string strSection, string strkey, string strValue, string strFilePath)
        {
            return (WritePrivateProfileString(strSection, strkey, strValue, strFilePath) > 0);
        }
        /// <summary>
        /// Resets subKey to an empty key by deleting its tree and creating it again; every error,
        /// including a failed create, is swallowed.
        /// </summary>
        public static void RemoteRegistry(string commonRegKey, string subKey)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser;
                key = key.OpenSubKey(commonRegKey, true);
                if (key != null)
                {
                    try
                    {
                        key.DeleteSubKeyTree(subKey);
                    }
                    catch
                    {
                    }
                    key.Close();
                }
                string errmsg;
                key = CreateSubKey(commonRegKey + @"\" + subKey, out errmsg);
                key.Flush();
                key.Close();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Creates the path under the current user, or opens it for writing when it already exists,
        /// including any missing intermediate keys. errmsg is empty on success and holds a message
        /// when the key comes back null.
        /// </summary>
        public static RegistryKey CreateSubKey(string subkey, out string errmsg)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(subkey);
            if (key == null)
            {
                errmsg = "Create reg key fail! 儲存機碼建立失敗!";
                return key;
            }
            errmsg = string.Empty;
            return key;
        }
        public static void SetRegistryKeyEncryptString(RegistryKey rk, string name, string value)
        {
            // Stored as binary so GetRegistryKeyEncryptString can cast it back to byte[].
            rk.SetValue(name, Encrypt(value, DefaultEncKey_), RegistryValueKind.Binary);
        }
        /// <summary>
        /// Serializes first and then encrypts, the reverse of GetRegistryKeyObj's
        /// decrypt-then-deserialize, and stores the result as binary.
        /// </summary>
        public static void SetRegistryKeyObj<TObj>(RegistryKey rk, string name, TObj obj, bool encrypt)
        {
            byte[] src = SerializeImpl<TObj>(obj);
            rk.SetValue(name, encrypt ? Encrypt(src, DefaultEncKey_) : src, RegistryValueKind.Binary);
        }
        public static void SetRegistryKeyValue(RegistryKey rk, string name, string value)
        {
            rk.SetValue(name, value, RegistryValueKind.String);
        }
        public static void SetRegistryKeyValue(RegistryKey rk, string name, int value)
        {
            rk.SetValue(name, value, RegistryValueKind.DWord);
        }
        public static void SetRegistryKeyValue(RegistryKey rk, string name, bool value)
        {
            // Stored as a DWORD 1 or 0, which GetRegistryKeyValue(bool) reads back through its
            // text "1" or "0".
            rk.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Saves one bitmap covering all monitors to path/fileName, using a default folder when
        /// path is empty and creating the folder if needed. Returns false on any error.
        /// </summary>
        public static bool ScreenCapture(string path, string fileName)
        {
            try
            {
                Rectangle empty = Rectangle.Empty;
                foreach (Screen screen in Screen.AllScreens)
                {
                    // The union of all screen bounds can start at negative coordinates when a
                    // monitor sits left of or above the primary one, so the copy uses its X/Y as
                    // the source origin.
                    empty = Rectangle.Union(empty, screen.Bounds);
                }
                Bitmap bitmap = new Bitmap(empty.Width, empty.Height);
                Graphics graphics = Graphics.FromImage(bitmap);
                graphics.CopyFromScreen(new Point(empty.X, empty.Y), new Point(0, 0), new Size(empty.Width, empty.Height));
                IntPtr hdc = graphics.GetHdc();
                graphics.ReleaseHdc(hdc);
                if (string.IsNullOrEmpty(path))
                {
                    path = @"c:\Temp\";
                }
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                bitmap.Save(Path.Combine(path, fileName));
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Shows a hidden form next to the taskbar, then brings the form to the front whether or
        /// not it was already visible. The taskbar edge is worked out from its rectangle; on a
        /// 1920x1080 screen with the taskbar at the bottom (0,1040,1920,1080), a 300x200 form lands
        /// at (1620,840).
        /// </summary>
        public static void ShowPopupForm(Form fm)
        {
            if (!fm.Visible)
            {
                fm.StartPosition = FormStartPosition.Manual;
                RECT taskbarRect = TaskbarRect;
                // Starting at the top-left corner means a top or left taskbar; being wider than
                // tall (Right at least Bottom) means top, so the form goes just below it at the
                // right; otherwise it goes just right of a left bar at the bottom.
                if ((taskbarRect.Left <= 0) && (taskbarRect.Top <= 0))
                {
                    if (taskbarRect.Right >= taskbarRect.Bottom)
                    {
                        fm.Location = new Point(taskbarRect.Right - fm.Width, taskbarRect.Bottom);
                    }
                    else
                    {
                        fm.Location = new Point(taskbarRect.Right, taskbarRect.Bottom - fm.Height);
                    }
                }
                else if (taskbarRect.Left <= 0)
                {
                    fm.Location = new Point(taskbarRect.Right - fm.Width, taskbarRect.Top - fm.Height);
                }
                else
                {
                    fm.Location = new Point(taskbarRect.Left - fm.Width, taskbarRect.Bottom - fm.Height);
                }
                fm.Visible = true;
            }
            fm.BringToFront();
        }
        /// <summary>
        /// Parses a date into a packed integer: yyyyMMdd when isDayNeeded, otherwise yyyyMM.
        /// Returns 0 for null or blank, -1 for invalid. Runs of digits are groups split by any
        /// non-digits, each shifting the result two places, so "2024/3/5" builds 2024, 202403,
        /// 20240305.
        /// </summary>
        public static int TryParseDate(string value, bool isDayNeeded)
        {
            if (value == null)
            {
                return 0;
            }
            value = value.Trim();
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            int result = 0;
            int parts = 0;
            int number = 0;
            int length = value.Length;
            int index = 0;
            while (index < length)
            {
                char ch = value[index++];
                if (char.IsDigit(ch))
                {
                    // The group keeps accumulating digits; at the last character the loop falls
                    // through so the final group is committed.
                    number = (number * 10) + (ch - '0');
                    if (index < length)
                    {
                        continue;
                    }
                }
                // Only a first group under 100 is taken as a two-digit year: "24-03" gives 2024
                // and then 202403.
                if ((parts == 0) && (number < 100))
                {
                    number += 2000;
                }
                result = (result * 100) + number;
                parts++;
                number = 0;
                // Skips the separator run so the next loop pass starts on a digit.
                while (index < length)
                {
                    if (char.IsDigit(value[index]))
                    {
                        break;
                    }
                    index++;
                }
            }
            if (result <= 0)
            {
                return -1;
            }
            // Under 9999 means a single group of 100 to 9998, taken as yyMM: "2403" becomes
            // 202403, which is rejected when a day is required.
            if (result < 9999)
            {
                if (!isDayNeeded)
                {
                    return (200000 + result);
                }
                return -1;
            }
            if (isDayNeeded)
            {
                int year = result / 10000;
                // A single six-digit group is yyMMdd: "240305" gives year 24, so 20000000 is added
                // to give 20240305.
                if (year < 100)
                {
                    result += 20000000;
                    year += 2000;
                }
                try
                {
                    // Building a DateTime rejects impossible dates such as a 30th of February.
                    new DateTime(year, (result / 100) % 100, result % 100);
                }
                catch
                {
                    return -1;
                }
                return result;
            }
            // Month mode checks only the last two digits, which must be 1 to 12.
            int month = result % 100;
            if ((month <= 0) || (12 < month))
            {
                return -1;
            }
            if (result <= 9999)
            {
                return (200000 + result);
            }
            return result;
        }

        /// <summary>
        /// Parses a time into packed HHmmss (0x2710 is 10000), or -1 when invalid. Digit-only input
        /// with more than four digits is HHmmss ("93015" is 9:30:15). Four or fewer digits are mmss
        /// when isSecNeeded ("3015" is 0:30:15) and HHmm otherwise ("0930" is 9:30:00, returned as
        /// 93000).
        /// </summary>
        public static int TryParseTime(string value, bool isSecNeeded)
        {
            int minute;
            int second;
            int hour;
            int number;
            value = value.Trim();
            string[] strArray = value.Split(new char[] { ':' });
            if (strArray.Length <= 1)
            {
                if (!int.TryParse(value, out number))
                {
                    return -1;
                }
                if (value.Length > 4)
                {
                    hour = number / 0x2710;
                    minute = (number / 100) % 100;
                    second = number % 100;
                }
                else if (isSecNeeded)
                {
                    hour = 0;
                    minute = number / 100;
                    second = number % 100;
                }
                else
                {
                    hour = number / 100;
                    minute = number % 100;
                    second = 0;
                }
            }
            else
            {
                // Colon form is "H:m" or "H:m:s"; parts beyond the third are ignored and missing
                // seconds are 0.
                if (!int.TryParse(strArray[0], out hour))
                {
                    return -1;
                }
                if (!int.TryParse(strArray[1], out minute))
                {
                    return -1;
                }
                if (strArray.Length >= 3)
                {
                    if (!int.TryParse(strArray[2], out second))
                    {
                        return -1;
                    }
                }
                else
                {
                    second = 0;
                }
            }
            // Range checks: hour 0 to 23 (0x18 is 24), minute and second 0 to 59, which also
            // rejects negative parts.
            if ((hour < 0) || (0x18 <= hour))
            {
                return -1;
            }
            if ((minute < 0) || (60 <= minute))
            {
                return -1;
            }
            if ((second < 0) || (60 <= second))
            {
                return -1;
            }
            return (((hour * 0x2710) + (minute * 100)) + second);
        }

        /// <summary>
        /// Formats a packed yyyyMMdd as "yyyy/MM/dd" without checking it: 20240305 gives
        /// "2024/03/05", while a yyyyMM value like 202403 gives "0020/24/03".
        /// </summary>
        public static string TryGetStrDate(int yyyyMMdd)
        {
            int year = yyyyMMdd / 0x2710;
            int month = (yyyyMMdd % 0x2710) / 100;
            int day = yyyyMMdd % 100;
            return string.Format("{0:0000}/{1:00}/{2:00}", year, month, day);
        }
        public static int GetTodayYYYYMMDD()
        {
            return GetDateYYYYMMDD(DateTime.Today);
        }
        /// <summary>
        /// Packs the date as year*10000 + month*100 + day, the form TryParseDate and TryGetStrDate
        /// use.
        /// </summary>
        public static int GetDateYYYYMMDD(DateTime dt)
        {
            return (((dt.Year * 0x2710) + (dt.Month * 100)) + dt.Day);
        }

        public static T Object2<T>(DataGridViewCell cell)
        {
            return Object2<T>(cell.Value);
        }
        public static string Object2String(DataGridViewCell cell)
        {
            return Object2String(cell.Value);
        }

        /// <summary>
        /// The cast must succeed exactly as written: a boxed int asked for as long fails the
        /// unboxing and returns default(T), as does null.
        /// </summary>
        public static T Object2<T>(object value)
        {
            if (value != null)
            {
                try
                {
                    return (T)value;
                }
                catch
                {
                }
            }
            return default(T);
        }
        public static string Object2String(object value)
        {
            if (value != null)
            {
                return value.ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Re-types a grid cell after an edit: the cell's text is converted to T with T's
        /// TypeConverter and stored back. On failure, isErrNull clears the cell and returns false;
        /// otherwise the cell gets default(T) and the method returns true. For T = int and text
        /// "abc" that means null or 0.
        /// </summary>
        public static bool SetCellValue<T>(DataGridView dgv, DataGridViewCellEventArgs e, bool isErrNull)
        {
            DataGridViewCell cell = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex];
            T confirmVal;
            try
            {
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                confirmVal = (T)converter.ConvertFromString(Object2String(cell));
            }
            catch
            {
                if (isErrNull)
                {
                    cell.Value = null;
                    return false;
                }
                confirmVal = default(T);
            }
            cell.Value = confirmVal;
            return true;
        }
        /// <summary>
        /// Standard normal cumulative distribution from a polynomial in t = 1/(1+p|z|) times the
        /// density; negative z uses the symmetry Φ(z) = 1 - Φ(-z). At z = 0, t = 1 and the
        /// coefficients sum to about 1.2533; times the density 0.39894 gives 1 - 0.5 = 0.5.
        /// </summary>
        public static double NormSCDF(double z)
        {
            double p = 0.2316419;
            double b1 = 0.31938153;
            double b2 = -0.356563782;
            double b3 = 1.781477937;
            double b4 = -1.821255978;
            double b5 = 1.330274429;
            double t;
            if (z >= 0.0)
            {
                t = 1.0 / (1.0 + (p * z));
            }
            else
            {
                t = 1.0 / (1.0 - (p * z));
            }
            // 6.283185307179586 is 2π, so this is the standard normal density at z.
            double pdf = (1.0 / Math.Sqrt(6.283185307179586)) * Math.Exp(-(z * z) / 2.0);
            double cdf = 1.0 - (pdf * ((((b1 * t) + ((b2 * t) * t)) + (((b3 * t) * t) * t)) + ((((b4 * t) * t) * t) * t) + (((((b5 * t) * t) * t) * t) * t)));
            if (z >= 0.0)
            {
                return cdf;
            }
            return (1.0 - cdf);
        }
        public static double NormPDF(double z)
        {
            return (Math.Exp((-z * z) / 2.0) / Math.Sqrt(6.283185307179586));
        }
        /// <summary>
        /// Inverse of NormSCDF by Newton's method from z = 0.5, stopping when Φ(z) is within 1E-07
        /// of p. For p = 0.5 the first step moves z by (0.69146-0.5)/0.35207 ≈ 0.5438 to about
        /// -0.044 before settling at 0.
        /// </summary>
        public static double NormSINV(double p)
        {
            if (p >= 0.9999999)
            {
                return NROMINV_Positive_Infinite;
            }
            if (p <= 1E-07)
            {
                return NROMINV_Negative_Infinite;
            }
            int iteration = 0;
            double error = 0.5;
            double z = 0.5;
            while (Math.Abs(error) > 1E-07)
            {
                double cdf = NormSCDF(z);
                double pdf = NormPDF(z);
                z -= (cdf - p) / pdf;
                error = p - NormSCDF(z);
                iteration++;
                // The cap keeps a slowly converging or oscillating sequence from looping forever;
                // callers must test for the overflow value.
                if (iteration >= 100)
                {
                    return NROMINV_Overflow;
                }
            }
            return z;
        }
        /// <summary>
        /// Black-Scholes call price with no dividends, time in years and rates and volatility as
        /// decimals. Example: sp 100, ex 100, rf 0, ttm 1, sigma 0.2 gives d1 = 0.1 and d2 = -0.1,
        /// so 100*(0.53983-0.46017) ≈ 7.97.
        /// </summary>
        public static double BS_CPrice(double sp, double ex, double rf, double ttm, double sigma)
        {
            if ((sp <= 0.0) || (ttm < 0.0))
            {
                return 0.0;
            }
            // Expired or zero volatility: the discounted intrinsic value. With ttm = 0 the
            // discount is 1, so sp 105 and ex 100 gives 5.
            if ((ttm == 0.0) || (sigma == 0.0))
            {
                if (sp > ex)
                {
                    return ((sp - ex) * Math.Exp(-ttm * rf));
                }
                return 0.0;
            }
            // A non-positive strike makes the call worth the whole spot.
            if (ex <= 0.0)
            {
                return sp;
            }
            // d1 = (ln(S/K) + (r + σ²/2)T)/(σ√T); d2 is d1 minus σ√T.
            double d1 = ((Math.Log(sp / ex) + ((rf + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma;
            double d2 = d1 - (sigma * Math.Sqrt(ttm));
            double n1 = NormSCDF(d1);
            double n2 = NormSCDF(d2);
            return ((sp * n1) - ((Math.Exp(-rf * ttm) * ex) * n2));
        }
        /// <summary>
        /// Black-Scholes put price with the same guards as the call, except that a non-positive
        /// strike is worth 0. With rf 0 it matches the call at the money: about 7.97 for the
        /// example above.
        /// </summary>
        public static double BS_PPrice(double sp, double ex, double rf, double ttm, double sigma)
        {
            if (((sp <= 0.0) || (ttm < 0.0)) || (ex <= 0.0))
            {
                return 0.0;
            }
            if ((ttm == 0.0) || (sigma == 0.0))
            {
                if (sp < ex)
                {
                    return ((ex - sp) * Math.Exp(-ttm * rf));
                }
                return 0.0;
            }
            double d1 = ((Math.Log(sp / ex) + ((rf + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma;
            double d2 = d1 - (sigma * Math.Sqrt(ttm));
            double n1 = NormSCDF(-d1);
            double n2 = NormSCDF(-d2);
            return ((Math.Exp(-rf * ttm) * ex) * n2 - (sp * n1));
        }
        /// <summary>
        /// Call price with a continuous yield q: the spot is discounted by e^(-qT) and the drift in
        /// d1 is r - q. With q = 0 it equals BS_CPrice.
        /// </summary>
        public static double BSQ_CPrice(double sp, double ex, double rf, double ttm, double sigma, double q)
        {
            if ((ttm == 0.0) || (sigma == 0.0))
            {
                if (sp > ex)
                {
                    return ((sp - ex) * Math.Exp(-ttm * (rf - q)));
                }
                return 0.0;
            }
            if ((sp <= 0.0) || (ttm < 0.0))
            {
                return 0.0;
            }
            if (ex <= 0.0)
            {
                return sp;
            }
            double d1 = ((Math.Log(sp / ex) + (((rf - q) + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma;
            double d2 = d1 - (sigma * Math.Sqrt(ttm));
            double n1 = NormSCDF(d1);
            double n2 = NormSCDF(d2);
            return ((sp * Math.Exp(-q * ttm)) * n1 - ((Math.Exp(-rf * ttm) * ex) * n2));
        }
        /// <summary>
        /// Put counterpart of BSQ_CPrice; a non-positive strike gives 0.
        /// </summary>
        public static double BSQ_PPrice(double sp, double ex, double rf, double ttm, double sigma, double q)
        {
            if ((sp <= 0.0) || (ttm < 0.0))
            {
                return 0.0;
            }
            if ((ttm == 0.0) || (sigma == 0.0))
            {
                if (sp < ex)
                {
                    return ((ex - sp) * Math.Exp(-ttm * (rf - q)));
                }
                return 0.0;
            }
            if (ex <= 0.0)
            {
                return 0.0;
            }
            double d1 = ((Math.Log(sp / ex) + (((rf - q) + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma;
            double d2 = d1 - (sigma * Math.Sqrt(ttm));
            double n1 = NormSCDF(-d1);
            double n2 = NormSCDF(-d2);
            return ((Math.Exp(-rf * ttm) * ex) * n2 - ((sp * Math.Exp(-q * ttm)) * n1));
        }
        /// <summary>
        /// Futures call price: the drift term drops out of d1 and the whole payoff is discounted at
        /// rf. Example: fp 100, ex 100, rf 0.05, ttm 1, sigma 0.2 gives e^(-0.05)*7.966 ≈ 7.58.
        /// </summary>
        public static double BSFut_CPrice(double fp, double ex, double rf, double ttm, double sigma)
        {
            if ((fp <= 0.0) || (ttm < 0.0))
            {
                return 0.0;
            }
            if ((ttm == 0.0) || (sigma == 0.0))
            {
                if (fp > ex)
                {
                    return ((fp - ex) * Math.Exp(-ttm * rf));
                }
                return 0.0;
            }
            if (ex <= 0.0)
            {
                return fp;
            }
            double d1 = ((Math.Log(fp / ex) + ((0.5 * sigma) * sigma) * ttm) / Math.Sqrt(ttm)) / sigma;
            double d2 = d1 - (sigma * Math.Sqrt(ttm));
            double n1 = NormSCDF(d1);
            double n2 = NormSCDF(d2);
            return (Math.Exp(-rf * ttm) * ((fp * n1) - (ex * n2)));
        }
        /// <summary>
        /// Futures put counterpart of BSFut_CPrice.
        /// </summary>
        public static double BSFut_PPrice(double fp, double ex, double rf, double ttm, double sigma)
        {
            if ((fp <= 0.0) || (ttm < 0.0))
            {
                return 0.0;
            }
            if ((ttm == 0.0) || (sigma == 0.0))
            {
                if (fp < ex)
                {
                    return ((ex - fp) * Math.Exp(-ttm * rf));
                }
                return 0.0;
            }
            if (ex <= 0.0)
            {
                return 0.0;
            }
            double d1 = ((Math.Log(fp / ex) + ((0.5 * sigma) * sigma) * ttm) / Math.Sqrt(ttm)) / sigma;
            double d2 = d1 - (sigma * Math.Sqrt(ttm));
            double n1 = NormSCDF(-d1);
            double n2 = NormSCDF(-d2);
            return (Math.Exp(-rf * ttm) * ((ex * n2) - (fp * n1)));
        }
        /// <summary>
        /// Vega per unit of volatility (a change of 1.0 in sigma), S√T·φ(d1). The example above
        /// gives 100*1*0.39695 ≈ 39.7, i.e. about 0.397 for one volatility point. Near expiry or at
        /// zero volatility it returns 0, which the implied-volatility solvers treat as a stop.
        /// </summary>
        public static double OptionVega(double sp, double ex, double rf, double ttm, double sigma)
        {
            if (((sp <= 0.0) || (ttm <= 1E-07)) || ((sigma == 0.0) || (ex <= 0.0)))
            {
                return 0.0;
            }
            double z = ((Math.Log(sp / ex) + ((rf + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma;
            return ((sp * Math.Sqrt(ttm)) * NormPDF(z));
        }
        /// <summary>
        /// Vega with yield q: S√T·φ(d1)·e^(-qT), with d1 using r - q.
        /// </summary>
        public static double OptionQVega(double sp, double ex, double rf, double ttm, double sigma, double q)
        {
            if (((sp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double z = ((Math.Log(sp / ex) + (((rf - q) + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma;
            return (((sp * Math.Sqrt(ttm)) * NormPDF(z)) * Math.Exp(-q * ttm));
        }
        /// <summary>
        /// Futures vega: F·e^(-rT)·√T·φ(d1), with d1 free of rf.
        /// </summary>
        public static double FutOptionVega(double fp, double ex, double rf, double ttm, double sigma)
        {
            if (((fp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double z = ((Math.Log(fp / ex) + (((0.5 * sigma) * sigma) * ttm)) / Math.Sqrt(ttm)) / sigma;
            return (((fp * Math.Exp(-rf * ttm)) * Math.Sqrt(ttm)) * NormPDF(z));
        }
        /// <summary>
        /// Gamma φ(d1)/(S·σ·√T), the same for calls and puts; the example above gives 0.39695/20 ≈
        /// 0.0198.
        /// </summary>
        public static double OptionGamma(double sp, double ex, double rf, double ttm, double sigma)
        {
            if (((sp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double pdf = NormPDF(((Math.Log(sp / ex) + ((rf + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma);
            return ((pdf / sp) / sigma) / Math.Sqrt(ttm);
        }
        /// <summary>
        /// Gamma with yield q, scaled by e^(-qT).
        /// </summary>
        public static double OptionQGamma(double sp, double ex, double rf, double ttm, double sigma, double q)
        {
            if (((sp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double pdf = NormPDF(((Math.Log(sp / ex) + (((rf - q) + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma);
            return (((pdf * Math.Exp(-q * ttm)) / sp) / sigma) / Math.Sqrt(ttm);
        }
        /// <summary>
        /// Futures gamma, scaled by e^(-rT).
        /// </summary>
        public static double FutOptionGamma(double fp, double ex, double rf, double ttm, double sigma)
        {
            if (((fp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double pdf = NormPDF(((Math.Log(fp / ex) + (((0.5 * sigma) * sigma) * ttm)) / Math.Sqrt(ttm)) / sigma);
            return (((pdf * Math.Exp(-rf * ttm)) / fp) / sigma) / Math.Sqrt(ttm);
        }
        /// <summary>
        /// Call theta per year: -S·φ(d1)·σ/(2√T) - r·K·e^(-rT)·N(d2). The example above with rf 0
        /// gives about -3.97 a year.
        /// </summary>
        public static double CallTheta(double sp, double ex, double rf, double ttm, double sigma)
        {
            if (((sp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double d1 = ((Math.Log(sp / ex) + ((rf + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma;
            double n2 = NormSCDF(d1 - (sigma * Math.Sqrt(ttm)));
            return -((NormPDF(d1) * ((sp * sigma) / Math.Sqrt(ttm)) / 2.0) + (((rf * ex) * Math.Exp(-rf * ttm)) * n2));
        }
        /// <summary>
        /// Put theta per year: the rate term is added back with N(-d2).
        /// </summary>
        public static double PutTheta(double sp, double ex, double rf, double ttm, double sigma)
        {
            if (((sp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double d1 = ((Math.Log(sp / ex) + ((rf + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma;
            double n2 = NormSCDF(-(d1 - (sigma * Math.Sqrt(ttm))));
            return -((NormPDF(d1) * ((sp * sigma) / Math.Sqrt(ttm)) / 2.0) - (((rf * ex) * Math.Exp(-rf * ttm)) * n2));
        }
        /// <summary>
        /// Call theta with yield q: the decay term is scaled by e^(-qT) and q·S·N(d1)·e^(-qT) is
        /// added.
        /// </summary>
        public static double CallQTheta(double sp, double ex, double rf, double ttm, double sigma, double q)
        {
            if (((sp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double d1 = ((Math.Log(sp / ex) + (((rf - q) + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma;
            double d2 = d1 - (sigma * Math.Sqrt(ttm));
            double n1 = NormSCDF(d1);
            double n2 = NormSCDF(d2);
            return -((((NormPDF(d1) * ((sp * sigma) * Math.Exp(-q * ttm))) / Math.Sqrt(ttm)) / 2.0) + ((((rf * ex) * Math.Exp(-rf * ttm)) * n2) - (((q * sp) * n1) * Math.Exp(-q * ttm))));
        }
        /// <summary>
        /// Put theta with yield q, using N(-d1) and N(-d2).
        /// </summary>
        public static double PutQTheta(double sp, double ex, double rf, double ttm, double sigma, double q)
        {
            if (((sp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double d1 = ((Math.Log(sp / ex) + (((rf - q) + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma;
            double d2 = d1 - (sigma * Math.Sqrt(ttm));
            double n1 = NormSCDF(-d1);
            double n2 = NormSCDF(-d2);
            return -((((NormPDF(d1) * ((sp * sigma) * Math.Exp(-q * ttm))) / Math.Sqrt(ttm)) / 2.0) - (((rf * ex) * Math.Exp(-rf * ttm)) * n2) + (((q * sp) * n1) * Math.Exp(-q * ttm)));
        }
        /// <summary>
        /// Futures call theta: decay of the discounted forward plus rf times the discounted F·N(d1)
        /// term, minus rf·K·e^(-rT)·N(d2).
        /// </summary>
        public static double FutCallTheta(double fp, double ex, double rf, double ttm, double sigma)
        {
            if (((fp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double d1 = ((Math.Log(fp / ex) + ((0.5 * sigma) * sigma) * ttm) / Math.Sqrt(ttm)) / sigma;
            double d2 = d1 - (sigma * Math.Sqrt(ttm));
            double n1 = NormSCDF(d1);
            double n2 = NormSCDF(d2);
            return -((((NormPDF(d1) * ((fp * Math.Exp(-ttm * rf)) * sigma)) / Math.Sqrt(ttm)) / 2.0) - (((rf * Math.Exp(-rf * ttm)) * fp) * n1) + (((rf * ex) * Math.Exp(-rf * ttm)) * n2));
        }
        /// <summary>
        /// Futures put theta, using N(-d1) and N(-d2).
        /// </summary>
        public static double FutPutTheta(double fp, double ex, double rf, double ttm, double sigma)
        {
            if (((fp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double d1 = ((Math.Log(fp / ex) + ((0.5 * sigma) * sigma) * ttm) / Math.Sqrt(ttm)) / sigma;
            double d2 = d1 - (sigma * Math.Sqrt(ttm));
            NormSCDF(d1);
            double n1 = NormSCDF(-d1);
            double n2 = NormSCDF(-d2);
            return -((((NormPDF(d1) * ((fp * Math.Exp(-rf * ttm)) * sigma)) / Math.Sqrt(ttm)) / 2.0) + (((rf * fp) * Math.Exp(-rf * ttm)) * n1) - (((rf * ex) * Math.Exp(-rf * ttm)) * n2));
        }
        /// <summary>
        /// Call delta N(d1). Within 1E-07 of expiry it is 1 at or above the strike and 0 below;
        /// zero volatility gives 0 whatever the moneyness.
        /// </summary>
        public static double CallDelta(double sp, double ex, double rf, double ttm, double sigma)
        {
            if ((sp <= 0.0) || (sigma == 0.0))
            {
                return 0.0;
            }
            if (ttm <= 1E-07)
            {
                if (sp >= ex)
                {
                    return 1.0;
                }
                return 0.0;
            }
            return NormSCDF(((Math.Log(sp / ex) + ((rf + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma);
        }
        /// <summary>
        /// Put delta N(d1) - 1. At expiry it is -1 at or below the strike, so exactly at the money
        /// the call reports 1 and the put -1.
        /// </summary>
        public static double PutDelta(double sp, double ex, double rf, double ttm, double sigma)
        {
            if ((sp <= 0.0) || (sigma == 0.0))
            {
                return 0.0;
            }
            if (ttm <= 1E-07)
            {
                if (sp <= ex)
                {
                    return -1.0;
                }
                return 0.0;
            }
            return (NormSCDF(((Math.Log(sp / ex) + ((rf + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma) - 1.0);
        }
        /// <summary>
        /// Call delta with yield q: e^(-qT)·N(d1).
        /// </summary>
        public static double CallQDelta(double sp, double ex, double rf, double ttm, double sigma, double q)
        {
            if ((sp <= 0.0) || (sigma == 0.0))
            {
                return 0.0;
            }
            if (ttm <= 1E-07)
            {
                if (sp >= ex)
                {
                    return 1.0;
                }
                return 0.0;
            }
            double d1 = ((Math.Log(sp / ex) + (((rf - q) + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma;
            return (Math.Exp(-q * ttm) * NormSCDF(d1));
        }
        /// <summary>
        /// Put delta with yield q: (N(d1) - 1)·e^(-qT).
        /// </summary>
        public static double PutQDelta(double sp, double ex, double rf, double ttm, double sigma, double q)
        {
            if ((sp <= 0.0) || (sigma == 0.0))
            {
                return 0.0;
            }
            if (ttm <= 1E-07)
            {
                if (sp <= ex)
                {
                    return -1.0;
                }
                return 0.0;
            }
            return ((NormSCDF(((Math.Log(sp / ex) + (((rf - q) + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma) - 1.0) * Math.Exp(-q * ttm));
        }
        /// <summary>
        /// Futures call delta: e^(-rT)·N(d1).
        /// </summary>
        public static double FutCallDelta(double fp, double ex, double rf, double ttm, double sigma)
        {
            if ((fp <= 0.0) || (sigma == 0.0))
            {
                return 0.0;
            }
            if (ttm <= 1E-07)
            {
                if (fp >= ex)
                {
                    return 1.0;
                }
                return 0.0;
            }
            return (NormSCDF(((Math.Log(fp / ex) + (((0.5 * sigma) * sigma) * ttm)) / Math.Sqrt(ttm)) / sigma) * Math.Exp(-rf * ttm));
        }
        /// <summary>
        /// Futures put delta: -e^(-rT)·N(-d1).
        /// </summary>
        public static double FutPutDelta(double fp, double ex, double rf, double ttm, double sigma)
        {
            if ((fp <= 0.0) || (sigma == 0.0))
            {
                return 0.0;
            }
            if (ttm <= 1E-07)
            {
                if (fp <= ex)
                {
                    return -1.0;
                }
                return 0.0;
            }
            return -(NormSCDF(-(((Math.Log(fp / ex) + (((0.5 * sigma) * sigma) * ttm)) / Math.Sqrt(ttm)) / sigma)) * Math.Exp(-rf * ttm));
        }
        /// <summary>
        /// Call rho per unit of rate, K·T·e^(-rT)·N(d2); the example above gives 100*0.46017 ≈
        /// 46.0.
        /// </summary>
        public static double CallRho(double sp, double ex, double rf, double ttm, double sigma)
        {
            if (((sp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double n2 = NormSCDF((((Math.Log(sp / ex) + ((rf + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma) - (sigma * Math.Sqrt(ttm)));
            return (((ttm * Math.Exp(-rf * ttm)) * n2) * ex);
        }
        /// <summary>
        /// Put rho: -K·T·e^(-rT)·N(-d2).
        /// </summary>
        public static double PutRho(double sp, double ex, double rf, double ttm, double sigma)
        {
            if (((sp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double n2 = NormSCDF(-((((Math.Log(sp / ex) + ((rf + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma) - (sigma * Math.Sqrt(ttm))));
            return -(((ttm * Math.Exp(-rf * ttm)) * n2) * ex);
        }
        /// <summary>
        /// Call rho with q inside d2.
        /// </summary>
        public static double CallQRho(double sp, double ex, double rf, double ttm, double sigma, double q)
        {
            if (((sp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double n2 = NormSCDF((((Math.Log(sp / ex) + (((rf - q) + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma) - (sigma * Math.Sqrt(ttm)));
            return (((ttm * Math.Exp(-rf * ttm)) * n2) * ex);
        }
        public static double PutQRho(double sp, double ex, double rf, double ttm, double sigma, double q)
        {
            if (((sp <= 0.0) || (ttm <= 1E-07)) || (sigma == 0.0))
            {
                return 0.0;
            }
            double n2 = NormSCDF(-((((Math.Log(sp / ex) + (((rf - q) + ((0.5 * sigma) * sigma)) * ttm)) / Math.Sqrt(ttm)) / sigma) - (sigma * Math.Sqrt(ttm))));
            return -(((ttm * Math.Exp(-rf * ttm)) * n2) * ex);
        }
        /// <summary>
        /// In the futures model rf appears only in the discount factor, so rho is -T times the
        /// price; the example above gives -7.58.
        /// </summary>
        public static double FutCallRho(double fp, double ex, double rf, double ttm, double sigma)
        {
            return (-ttm * BSFut_CPrice(fp, ex, rf, ttm, sigma));
        }
        public static double FutPutRho(double fp, double ex, double rf, double ttm, double sigma)
        {
            return (-ttm * BSFut_PPrice(fp, ex, rf, ttm, sigma));
        }
        /// <summary>
        /// Implied volatility of a call by Newton steps σ -= (model - market)/vega until a step is
        /// at most 0.0001. Returns -1 for a non-positive spot or premium or when it does not
        /// converge, and 0 when expired, when the premium is below the price at 0.0001 volatility,
        /// or when vega becomes negligible.
        /// </summary>
        public static double ImpVol_CallNewton(double sp, double ex, double rf, double ttm, double cp)
        {
            if ((sp <= 0.0) || (cp <= 0.0))
            {
                return -1.0;
            }
            if (ttm <= 1E-07)
            {
                return 0.0;
            }
            if (cp < BS_CPrice(sp, ex, rf, ttm, 0.0001))
            {
                return 0.0;
            }
            // Starting guess sqrt(|2·ln(sp/ex + rf·ttm)|/ttm): sp 100, ex 100, rf 0.05, ttm 1
            // gives sqrt(2·ln 1.05) ≈ 0.312.
            double sigma = Math.Pow(Math.Abs((Math.Log((sp / ex) + (rf * ttm)) * 2.0) / ttm), 0.5);
            double step = 0.5;
            int iteration = 1;
            double vega = 1.0;
            while (Math.Abs(step) > 0.0001)
            {
                vega = OptionVega(sp, ex, rf, ttm, sigma);
                if ((vega == 0.0) || (Math.Abs(vega) < Math.Pow(10.0, -8.0)))
                {
                    return 0.0;
                }
                step = (BS_CPrice(sp, ex, rf, ttm, sigma) - cp) / vega;
                sigma -= step;
                // The counter is checked after the update and before the loop test, so the 21st
                // update returns -1 even if that step was small enough.
                if (iteration > 20)
                {
                    return -1.0;
                }
                iteration++;
            }
            return sigma;
        }
        /// <summary>
        /// Put version of ImpVol_CallNewton, with a 1E-07 vega cut-off and IV_Minimum as the
        /// tolerance; step starts at 1.0 only to enter the loop.
        /// </summary>
        public static double ImpVol_PutNewton(double sp, double ex, double rf, double ttm, double cp)
        {
            if ((sp <= 0.0) || (cp <= 0.0))
            {
                return -1.0;
            }
            if (ttm <= 1E-07)
            {
                return 0.0;
            }
            if (cp < BS_PPrice(sp, ex, rf, ttm, IV_Minimum))
            {
                return 0.0;
            }
            double sigma = Math.Pow(Math.Abs((Math.Log((sp / ex) + (rf * ttm)) * 2.0) / ttm), 0.5);
            double step = 1.0;
            double vega = 1.0;
            int iteration = 1;
            while (Math.Abs(step) > IV_Minimum)
            {
                vega = OptionVega(sp, ex, rf, ttm, sigma);
                if ((vega == 0.0) || (Math.Abs(vega) < Math.Pow(10.0, -7.0)))
                {
                    return 0.0;
                }
                step = (BS_PPrice(sp, ex, rf, ttm, sigma) - cp) / vega;
                sigma -= step;
                if (iteration > 20)
                {
                    return -1.0;
                }
                iteration++;
            }
            return sigma;
        }
        /// <summary>
        /// Yield version of the call solver: BSQ_CPrice and OptionQVega, with r - q in the starting
        /// guess.
        /// </summary>
        public static double ImpVol_QCallNewton(double sp, double ex, double rf, double ttm, double cp, double q)
        {
            if ((sp <= 0.0) || (cp <= 0.0))
            {
                return -1.0;
            }
            if (ttm <= 1E-07)
            {
                return 0.0;
            }
            if (cp < BSQ_CPrice(sp, ex, rf, ttm, IV_Minimum, q))
            {
                return 0.0;
            }
            double sigma = Math.Pow(Math.Abs((Math.Log((sp / ex) + ((rf - q) * ttm)) * 2.0) / ttm), 0.5);
            double step = 0.5;
            double vega = 1.0;
            int iteration = 1;
            while (Math.Abs(step) > IV_Minimum)
            {
                vega = OptionQVega(sp, ex, rf, ttm, sigma, q);
                if ((vega == 0.0) || (Math.Abs(vega) < Math.Pow(10.0, -7.0)))
                {
                    return 0.0;
                }
                step = (BSQ_CPrice(sp, ex, rf, ttm, sigma, q) - cp) / vega;
                sigma -= step;
                if (iteration > 20)
                {
                    return -1.0;
                }
                iteration++;
            }
            return sigma;
        }
        /// <summary>
        /// Yield version of the put solver.
        /// </summary>
        public static double ImpVol_QPutNewton(double sp, double ex, double rf, double ttm, double cp, double q)
        {
            if ((sp <= 0.0) || (cp <= 0.0))
            {
                return -1.0;
            }
            if (ttm <= 1E-07)
            {
                return 0.0;
            }
            if (cp < BSQ_PPrice(sp, ex, rf, ttm, IV_Minimum, q))
            {
                return 0.0;
            }
            double sigma = Math.Pow(Math.Abs((Math.Log((sp / ex) + ((rf - q) * ttm)) * 2.0) / ttm), 0.5);
            double step = 1.0;
            double vega = 1.0;
            int iteration = 1;
            while (Math.Abs(step) > IV_Minimum)
            {
                vega = OptionQVega(sp, ex, rf, ttm, sigma, q);
                if ((vega == 0.0) || (Math.Abs(vega) < Math.Pow(10.0, -7.0)))
                {
                    return 0.0;
                }
                step = (BSQ_PPrice(sp, ex, rf, ttm, sigma, q) - cp) / vega;
                sigma -= step;
                if (iteration > 20)
                {
                    return -1.0;
                }
                iteration++;
            }
            return sigma;
        }
        /// <summary>
        /// Futures call solver using BSFut_CPrice and FutOptionVega; the same sentinel returns
        /// apply.
        /// </summary>
        public static double ImpVol_FutCallNewton(double fp, double ex, double rf, double ttm, double cp)
        {
            if ((fp <= 0.0) || (cp <= 0.0))
            {
                return -1.0;
            }
            if (ttm <= 1E-07)
            {
                return 0.0;
            }
            if (cp < BSFut_CPrice(fp, ex, rf, ttm, 0.0001))
            {
                return 0.0;
            }
            // Starting guess sqrt(|2·(ln(fp/ex) + rf·ttm)|/ttm): fp = ex, rf 0.05, ttm 1 gives
            // sqrt(0.1) ≈ 0.316.
            double sigma = Math.Pow(Math.Abs((Math.Log(fp / ex) + (rf * ttm)) * 2.0) / ttm, 0.5);
            double step = 0.5;
            int iteration = 1;
            double vega = 1.0;
            while (Math.Abs(step) > 0.0001)
            {
                vega = FutOptionVega(fp, ex, rf, ttm, sigma);
                if ((vega == 0.0) || (Math.Abs(vega) < Math.Pow(10.0, -8.0)))
                {
                    return 0.0;
                }
                step = (BSFut_CPrice(fp, ex, rf, ttm, sigma) - cp) / vega;
                sigma -= step;
                if (iteration > 20)
                {
                    return -1.0;
                }
                iteration++;
            }
            return sigma;
        }
        /// <summary>
        /// Futures put solver; its starting guess has the same form as the spot solvers'.
        /// </summary>
        public static double ImpVol_FutPutNewton(double fp, double ex, double rf, double ttm, double cp)
        {
            if ((fp <= 0.0) || (cp <= 0.0))
            {
                return -1.0;
            }
            if (ttm <= 1E-07)
            {
                return 0.0;
            }
            if (cp < BSFut_PPrice(fp, ex, rf, ttm, 0.0001))
            {
                return 0.0;
            }
            double sigma = Math.Pow(Math.Abs((Math.Log((fp / ex) + (rf * ttm)) * 2.0) / ttm), 0.5);
            double step = 1.0;
            double vega = 1.0;
            int iteration = 1;
            while (Math.Abs(step) > 0.0001)
            {
                vega = FutOptionVega(fp, ex, rf, ttm, sigma);
                if ((vega == 0.0) || (Math.Abs(vega) < Math.Pow(10.0, -7.0)))
                {
                    return 0.0;
                }
                step = (BSFut_PPrice(fp, ex, rf, ttm, sigma) - cp) / vega;
                sigma -= step;
                if (iteration > 20)
                {
                    return -1.0;
                }
                iteration++;
            }
            return sigma;
        }
        /// <summary>
        /// Prices a call (bCP true) or put under the model code: 0 plain, 1 with yield q, 2
        /// futures, where sp is read as the futures price and q is ignored. Any other code gives 0.
        /// </summary>
        public static double BS_Price(bool bCP, double sp, double ex, double r, double ttm, double sigma, double q, int greeksMethod)
        {
            switch (greeksMethod)
            {
                case 0:
                    if (!bCP)
                    {
                        return BS_PPrice(sp, ex, r, ttm, sigma);
                    }
                    return BS_CPrice(sp, ex, r, ttm, sigma);

                case 1:
                    if (!bCP)
                    {
                        return BSQ_PPrice(sp, ex, r, ttm, sigma, q);
                    }
                    return BSQ_CPrice(sp, ex, r, ttm, sigma, q);

                case 2:
                    if (!bCP)
                    {
                        return BSFut_PPrice(sp, ex, r, ttm, sigma);
                    }
                    return BSFut_CPrice(sp, ex, r, ttm, sigma);
            }
            return 0.0;
        }
        /// <summary>
        /// Implied volatility for a market premium pcp under the same model codes, passing through
        /// the solvers' -1 and 0 results; an unknown code gives 0.
        /// </summary>
        public static double BS_ImpliedVol(bool bCP, double sp, double ex, double r, double ttm, double q, double pcp, int greeksMethod)
        {
            switch (greeksMethod)
            {
                case 0:
                    if (!bCP)
                    {
                        return ImpVol_PutNewton(sp, ex, r, ttm, pcp);
                    }
                    return ImpVol_CallNewton(sp, ex, r, ttm, pcp);

                case 1:
                    if (!bCP)
                    {
                        return ImpVol_QPutNewton(sp, ex, r, ttm, pcp, q);
                    }
                    return ImpVol_QCallNewton(sp, ex, r, ttm, pcp, q);

                case 2:
                    if (!bCP)
                    {
                        return ImpVol_FutPutNewton(sp, ex, r, ttm, pcp);
                    }
                    return ImpVol_FutCallNewton(sp, ex, r, ttm, pcp);
            }
            return 0.0;
        }
        /// <summary>
        /// Delta dispatcher; bCP picks call or put.
        /// </summary>
        public static double BS_Delta(bool bCP, double sp, double ex, double r, double ttm, double sigma, double q, int greeksMethod)
        {
            switch (greeksMethod)
            {
                case 0:
                    if (!bCP)
                    {
                        return PutDelta(sp, ex, r, ttm, sigma);
                    }
                    return CallDelta(sp, ex, r, ttm, sigma);

                case 1:
                    if (!bCP)
                    {
                        return PutQDelta(sp, ex, r, ttm, sigma, q);
                    }
                    return CallQDelta(sp, ex, r, ttm, sigma, q);

                case 2:
                    if (!bCP)
                    {
                        return FutPutDelta(sp, ex, r, ttm, sigma);
                    }
                    return FutCallDelta(sp, ex, r, ttm, sigma);
            }
            return 0.0;
        }
        /// <summary>
        /// Gamma is the same for calls and puts, so bCP is unused.
        /// </summary>
        public static double BS_Gamma(bool bCP, double sp, double ex, double r, double ttm, double sigma, double q, int greeksMethod)
        {
            switch (greeksMethod)
            {
                case 0:
                    return OptionGamma(sp, ex, r, ttm, sigma);

                case 1:
                    return OptionQGamma(sp, ex, r, ttm, sigma, q);

                case 2:
                    return FutOptionGamma(sp, ex, r, ttm, sigma);
            }
            return 0.0;
        }
        /// <summary>
        /// Vega is the same for calls and puts, so bCP is unused.
        /// </summary>
        public static double BS_Vega(bool bCP, double sp, double ex, double r, double ttm, double sigma, double q, int greeksMethod)
        {
            switch (greeksMethod)
            {
                case 0:
                    return OptionVega(sp, ex, r, ttm, sigma);

                case 1:
                    return OptionQVega(sp, ex, r, ttm, sigma, q);

                case 2:
                    return FutOptionVega(sp, ex, r, ttm, sigma);
            }
            return 0.0;
        }
        /// <summary>
        /// Theta dispatcher, in per-year units.
        /// </summary>
        public static double BS_Theta(bool bCP, double sp, double ex, double r, double ttm, double sigma, double q, int greeksMethod)
        {
            switch (greeksMethod)
            {
                case 0:
                    if (!bCP)
                    {
                        return PutTheta(sp, ex, r, ttm, sigma);
                    }
                    return CallTheta(sp, ex, r, ttm, sigma);

                case 1:
                    if (!bCP)
                    {
                        return PutQTheta(sp, ex, r, ttm, sigma, q);
                    }
                    return CallQTheta(sp, ex, r, ttm, sigma, q);

                case 2:
                    if (!bCP)
                    {
                        return FutPutTheta(sp, ex, r, ttm, sigma);
                    }
                    return FutCallTheta(sp, ex, r, ttm, sigma);
            }
            return 0.0;
        }
        /// <summary>
        /// Rho dispatcher; the futures model derives rho from the price.
        /// </summary>
        public static double BS_Rho(bool bCP, double sp, double ex, double r, double ttm, double sigma, double q, int greeksMethod)
        {
            switch (greeksMethod)
            {
                case 0:
                    if (!bCP)
                    {
                        return PutRho(sp, ex, r, ttm, sigma);
                    }
                    return CallRho(sp, ex, r, ttm, sigma);

                case 1:
                    if (!bCP)
                    {
                        return PutQRho(sp, ex, r, ttm, sigma, q);
                    }
                    return CallQRho(sp, ex, r, ttm, sigma, q);

                case 2:
                    if (!bCP)
                    {
                        return FutPutRho(sp, ex, r, ttm, sigma);
                    }
                    return FutCallRho(sp, ex, r, ttm, sigma);
            }
            return 0.0;
        }
        /// <summary>
        /// Reads the maturity week from a symbol containing TX1, TX2, TX4 or TX5, checked in that
        /// order; anything else, monthly symbols included, is week 3.
        /// </summary>
        public static int OptionMaturityWeek(string strSymbol)
        {
            int week = 3;
            if (strSymbol.Contains("TX1"))
            {
                week = 1;
            }
            else if (strSymbol.Contains("TX2"))
            {
                week = 2;
            }
            else if (strSymbol.Contains("TX4"))
            {
                week = 4;
            }
            else if (strSymbol.Contains("TX5"))
            {
                week = 5;
            }
            return week;
        }
        /// <summary>
        /// Turns the remaining trading days into a year fraction, counting 245 days as one year.
        /// </summary>
        public static double OptionOverMaturityDayRate(int iYYYY, int iMM, int iMaturityWeek)
        {
            return (((double)OptionOverMaturityDay(iYYYY, iMM, iMaturityWeek)) / 245.0);
        }
        /// <summary>
        /// Trading days from today to the iMaturityWeek-th Wednesday of the month, plus one while
        /// the clock is before 13:45 today. Days are counted in calendar days within the current
        /// week and without weekends after it. Years before the cut-off, an invalid month or a week
        /// outside 0 to 5 give 0, and a past maturity gives 0.
        /// </summary>
        public static int OptionOverMaturityDay(int iYYYY, int iMM, int iMaturityWeek)
        {
            DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            if ((((iYYYY < 2012) || (iMM < 1)) || ((iMM > 12) || (iMaturityWeek < 0))) || (iMaturityWeek > 5))
            {
                return 0;
            }
            DateTime time = new DateTime(iYYYY, iMM, 1, 0, 0, 0);
            // Finds the month's first Wednesday; week n is then 7·(n-1) days later, so week 0
            // lands a week before that Wednesday.
            while (time.DayOfWeek != DayOfWeek.Wednesday)
            {
                time = time.AddDays(1.0);
            }
            DateTime maturity = time.AddDays((double)(7 * (iMaturityWeek - 1)));
            // The numeric day of week is 0 for Sunday to 6 for Saturday; weekStart is this week's
            // Monday (the next day on a Sunday) and weekEnd the Sunday six days after it.
            int dayOfWeek = Convert.ToInt32(Enum.Format(typeof(DayOfWeek), now.DayOfWeek, "d"));
            DateTime weekStart = now.AddDays((double)(1 - dayOfWeek));
            DateTime weekEnd = weekStart.AddDays(6.0);
            int days = 0;
            TimeSpan span;
            if (maturity > weekEnd)
            {
                span = (TimeSpan)(weekEnd - now);
                // Days left until Sunday minus the weekend. For a Monday with maturity on the
                // Wednesday 16 days later: 6 - 2 = 4, plus 10 later days giving 5 + 3 = 8, making
                // 12, and 13 before 13:45, which counts every weekday from today through maturity.
                int daysThisWeek = ((int)span.TotalDays) - 2;
                span = (TimeSpan)(maturity - weekEnd);
                int daysAfter = (int)span.TotalDays;
                days = (daysThisWeek + ((daysAfter / 7) * 5)) + (daysAfter % 7);
            }
            else
            {
                // Within the current week plain calendar days are used: Monday to Wednesday is 2,
                // or 3 before 13:45.
                days = (int)(maturity - now).TotalDays;
            }
            DateTime current = DateTime.Now;
            // 0x2d is 45, so the cut-off is 13:45 today.
            span = (TimeSpan)(new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 13, 0x2d, 0) - current);
            if (span.Ticks > 0L)
            {
                days++;
            }
            if (days > 0)
            {
                return days;
            }
            return 0;
        }
        /// <summary>
        /// Rewrites a "TXOW." or "MXFW." key to the contract for this week's Wednesday. Counting
        /// from the 1st of the month, the week number goes up on the day after each Wednesday, so a
        /// Wednesday still belongs to the week that ends on it. Week 3 maps to the monthly
        /// "TXO."/"MXF." prefix; any other week to "TX{n}."/"MX{n}.".
        /// </summary>
        public static void GetWeekOptionWednesdayThisWeek(ref string strSymbolKey)
        {
            bool passedWednesday = false;
            DateTime now = DateTime.Now;
            DateTime day = new DateTime(now.Year, now.Month, 1, 0, 0, 0);
            DateTime monthEnd = day.AddMonths(1).AddDays(-1.0);
            int week = 1;
            do
            {
                if (passedWednesday)
                {
                    week++;
                    passedWednesday = false;
                    // From week 5 on, with under six days left in the month, the contract is the
                    // next month's first week.
                    if (week >= 5)
                    {
                        TimeSpan span = (TimeSpan)(monthEnd - day);
                        if (span.TotalDays < 6.0)
                        {
                            week = 1;
                        }
                    }
                }
                if (day.DayOfWeek == DayOfWeek.Wednesday)
                {
                    passedWednesday = true;
                }
                if (day.Day == now.Day)
                {
                    break;
                }
                day = day.AddDays(1.0);
            }
            while (true);
            if (week == 3)
            {
                // A key that isn't "TXOW." is taken to be "MXFW."; Replace changes every
                // occurrence of the prefix text in the key.
                if (string.Compare(strSymbolKey.Substring(0, 5), "TXOW.") == 0)
                {
                    strSymbolKey = strSymbolKey.Replace("TXOW.", "TXO.");
                }
                else
                {
                    strSymbolKey = strSymbolKey.Replace("MXFW.", "MXF.");
                }
            }
            else if (string.Compare(strSymbolKey.Substring(0, 5), "TXOW.") == 0)
            {
                strSymbolKey = strSymbolKey.Replace("TXOW.", string.Format("TX{0}.", week));
            }
            else
            {
                strSymbolKey = strSymbolKey.Replace("MXFW.", string.Format("MX{0}.", week));
            }
        }
        /// <summary>
        /// Rewrites "TXON."/"MXFN." to next week's contract. Here the week goes up on each
        /// Wednesday itself, so on the month's first Wednesday the result is already week 2; the
        /// wrap to week 1 uses a seven-day limit.
        /// </summary>
        public static void GetWeekOptionWednesdayNextWeek(ref string strSymbolKey)
        {
            DateTime now = DateTime.Now;
            DateTime day = new DateTime(now.Year, now.Month, 1, 0, 0, 0);
            DateTime monthEnd = day.AddMonths(1).AddDays(-1.0);
            int week = 1;
            do
            {
                if (day.DayOfWeek == DayOfWeek.Wednesday)
                {
                    week++;
                    if (week >= 5)
                    {
                        TimeSpan span = (TimeSpan)(monthEnd - day);
                        if (span.TotalDays < 7.0)
                        {
                            week = 1;
                        }
                    }
                }
                if (day.Day == now.Day)
                {
                    break;
                }
                day = day.AddDays(1.0);
            }
            while (true);
            if (week == 3)
            {
                if (string.Compare(strSymbolKey.Substring(0, 5), "TXON.") == 0)
                {
                    strSymbolKey = strSymbolKey.Replace("TXON.", "TXO.");
                }
                else
                {
                    strSymbolKey = strSymbolKey.Replace("MXFN.", "MXF.");
                }
            }
            else if (string.Compare(strSymbolKey.Substring(0, 5), "TXON.") == 0)
            {
                strSymbolKey = strSymbolKey.Replace("TXON.", string.Format("TX{0}.", week));
            }
            else
            {
                strSymbolKey = strSymbolKey.Replace("MXFN.", string.Format("MX{0}.", week));
            }
        }
        /// <summary>
        /// Dispatches the four weekly prefixes to the rewriting methods and returns whether the key
        /// was rewritten; keys shorter than five characters are left alone, which also keeps the
        /// Substring(0, 5) calls in those methods in range.
        /// </summary>
        public static bool ParseWeekOptionContract(ref string strSymbolKey)
        {
            if (strSymbolKey.Length < 5)
            {
                return false;
            }
            string prefix = strSymbolKey.Substring(0, 5);
            if ((string.Compare(prefix, "TXOW.") == 0) || (string.Compare(prefix, "MXFW.") == 0))
            {
                GetWeekOptionWednesdayThisWeek(ref strSymbolKey);
                return true;
            }
            if ((string.Compare(prefix, "TXON.") == 0) || (string.Compare(prefix, "MXFN.") == 0))
            {
                GetWeekOptionWednesdayNextWeek(ref strSymbolKey);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Loads exchange IDs from a file next to the executable. Each line is exchange, splitChar,
        /// symbol and possibly more fields; a later line replaces an earlier one for the same
        /// symbol. Reading stops at the first empty line, and all errors are swallowed.
        /// </summary>
        public static void QueryExchangeInfo(string FileName, char splitChar)
        {
            try
            {
                string path = Application.StartupPath + @"\" + FileName;
                if (File.Exists(path))
                {
                    StreamReader reader = new StreamReader(path);
                    for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                    {
                        string[] fields = line.Split(new char[] { splitChar });
                        if (fields.Length >= 2)
                        {
                            if (ExchangeMaps.ContainsKey(fields[1]))
                            {
                                ExchangeMaps.Remove(fields[1]);
                            }
                            ExchangeMaps.Add(fields[1], fields[0]);
                        }
                    }
                    reader.Close();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Unknown symbols give an empty string; TryGetValue sets the out value to null on a miss,
        /// which the check below turns back into empty.
        /// </summary>
        public static string GetExchangeID(string symbolName)
        {
            string str = string.Empty;
            ExchangeMaps.TryGetValue(symbolName, out str);
            if (str == null)
            {
                str = string.Empty;
            }
            return str;
        }
        /// <summary>
        /// Resolves the local host (empty name) and returns its first IPv4 address in the order the
        /// resolver lists them; with no IPv4 address the [0] index throws.
        /// </summary>
        public static string GetLocalIPv4()
        {
            return Array.FindAll(Dns.GetHostEntry(string.Empty).AddressList, a => (a.AddressFamily == AddressFamily.InterNetwork))[0].ToString();
        }

        /// <summary>
        /// Same layout as the Win32 RECT (four ints: left, top, right, bottom) so GetWindowRect can
        /// fill it directly; the field order must stay as it is.
        /// </summary>
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }
}
