/*
 * Lets the user edit a Discord webhook and a Telegram bot token and chat ID, loading the current
 * values from the shared GlobalData instance and saving them both to that instance and to the
 * registry under the path given to the constructor. Each service has its own save button. Edits,
 * resets and clears enable it, and a completed save disables it again. Saving Telegram settings
 * first asks Telegram's getUpdates endpoint for a chat ID using the entered token, and writes
 * nothing when no chat ID can be found.
 */
using Core.GlobalData;
using EvbeLia.JsonSupport;
using Newtonsoft.Json;
using RegistryKeyRepository;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using WebUrl45;

namespace Core.UI
{
    using GlobalData = Core.GlobalData.GlobalData;
    /// <summary>
    /// NotifySettingsWindow.xaml 的互動邏輯
    /// </summary>
    [SuppressMessage("Performance", "CA1859", Justification = "<暫止>")]
    [SuppressMessage("Style", "IDE0060", Justification = "<暫止>")]
    public partial class NotifySettingsWindow : Window
    {
        /// <summary>
        /// Registry key path given by the caller; every RegistryHelper.SetValue call in this window
        /// writes its value under it.
        /// </summary>
        public string RegRoot { get; private set; }

        /// <summary>
        /// These properties read and write the text boxes directly, so they always return what is
        /// currently shown in the window, saved or not.
        /// </summary>
        public string DiscordWebhook
        {
            get { return DiscordWebhookTextBox.Text; }
            set { DiscordWebhookTextBox.Text = value; }
        }

        public string TelegramAPI
        {
            get { return TelegramApiTextBox.Text; }
            set { TelegramApiTextBox.Text = value; }
        }

        public string TelegramChatID
        {
            get { return TelegramChatIDTextBox.Text; }
            set { TelegramChatIDTextBox.Text = value; }
        }

        /// <summary>
        /// Shared settings holder: it supplies the initial and reset values and receives every
        /// saved value.
        /// </summary>
        GlobalData _globalData = GlobalData.GetInstance();

        string _discordWebhook = string.Empty;
        string _telegramAPI = string.Empty;
        string _telegramChatID = string.Empty;

        public NotifySettingsWindow(string regPath)
        {
            InitializeComponent();

            RegRoot = regPath;
            /*初始化Discord设置*/
            DiscordWebhook = _globalData.DiscordWebhook;
            // Assigning DiscordWebhook above raises the Discord box's TextChanged handler, which
            // enables saving; disabling it here keeps Save off until the user actually changes
            // something.
            SaveDiscordButton.IsEnabled = false;
            /*初始化Telegram设置*/
            TelegramAPI = _globalData.TelegramAPI;
            TelegramChatID = _globalData.TelegramChatID;
            // Same reason as the Discord button: setting TelegramAPI just before fires the API
            // box's TextChanged handler, which would otherwise leave Save enabled.
            SaveTelegramButton.IsEnabled = false;
        }

        /// <summary>
        /// 保存Discord设置的按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveDiscordButton_Click(object sender, RoutedEventArgs e)
        {
            /*保存设置到全局数据*/
            _globalData.DiscordWebhook = DiscordWebhook;
            /*保存设置到注册表*/
            RegistryHelper.SetValue(RegRoot, "DiscordWebhook", DiscordWebhook);
            // The value is now stored in both places, so Save stays off until the next edit, reset
            // or clear.
            SaveDiscordButton.IsEnabled = false;
        }

        /// <summary>
        /// 重置Discord设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetDiscordButton_Click(object sender, RoutedEventArgs e)
        {
            /*重置设置*/
            DiscordWebhook = _globalData.DiscordWebhook;
            /*使保存按钮可用*/
            SaveDiscordButton.IsEnabled = true;
        }

        /// <summary>
        /// 清除Discord设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearDiscordButton_Click(object sender, RoutedEventArgs e)
        {
            /*清除设置*/
            DiscordWebhook = string.Empty;
            /*使保存按钮可用*/
            SaveDiscordButton.IsEnabled = true;
        }

        /// <summary>
        /// Discord Webhook文本框内容被变更事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DiscordWebhookTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Fires on programmatic changes as well as typing, so reset and clear also enable Save
            // through this handler.
            SaveDiscordButton.IsEnabled = true;
        }

        /// <summary>
        /// 保存Telegram设置到全局数据以及注册表，并将保存按钮设置为不可用
        /// </summary>
        private void SaveTelegram()
        {
            /*保存设置到全局数据*/
            _globalData.TelegramAPI = TelegramAPI;
            // The global values are updated before the registry writes, so the running program
            // sees new values even if persisting them is what fails.
            _globalData.TelegramChatID = TelegramChatID;
            /*保存设置到注册表*/
            RegistryHelper.SetValue(RegRoot, "TelegramAPI", TelegramAPI);
            RegistryHelper.SetValue(RegRoot, "TelegramChatID", TelegramChatID);
            SaveTelegramButton.IsEnabled = false;
        }

        /// <summary>
        /// 保存Telegram设置的按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveTelegramButton_Click(object sender, RoutedEventArgs e)
        {
            string botToken = TelegramAPI;

            // An empty token skips the Telegram lookup entirely: both boxes and the status line
            // are cleared and the empty values are saved, which removes the stored Telegram
            // settings.
            if (string.IsNullOrEmpty(botToken))
            {
                ChatIdStatusText.Text = string.Empty;
                TelegramAPI = string.Empty;
                TelegramChatID = string.Empty;
                SaveTelegram();
                return;
            }

            // Returns null for any failure: an HTTP error, a bad reply, no updates, or an
            // exception.
            string chatId = GetChatIdFromTelegram(botToken);

            // Failure path: an error message is shown and nothing is saved.
            if (string.IsNullOrEmpty(chatId))
            {
                ChatIdStatusText.Text = "儲存失敗：無法取得ChatID";

                /*如果全局变量中保存有Telegram的设置数据则重置文本框中的内容为保存过的内容*/
                if (!string.IsNullOrEmpty(_globalData.TelegramAPI) && !string.IsNullOrEmpty(_globalData.TelegramChatID))
                {
                    /*重置设置*/
                    TelegramAPI = _globalData.TelegramAPI;
                    // The boxes go back to the stored values only when both stored values are
                    // non-empty; otherwise the user's typed token stays so it can be corrected.
                    TelegramChatID = _globalData.TelegramChatID;
                }
                /*使保存按钮不可用*/
                SaveTelegramButton.IsEnabled = false;
                return;
            }

            // The chat ID from Telegram replaces whatever was typed in the chat ID box.
            TelegramChatID = chatId;
            ChatIdStatusText.Text = string.Empty;

            _globalData.TelegramAPI = TelegramAPI;
            _globalData.TelegramChatID = TelegramChatID;
            // Writes the values to GlobalData again, persists them to the registry and disables
            // Save.
            SaveTelegram();
        }

        /// <summary>
        /// 从Telegram获取ChatID的添加方法
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private string? GetChatIdFromTelegram(string token)
        {
            try
            {
                var http = new HttpAgent("", 100);
                // The token is placed in the URL path, as the Bot API expects; a token containing
                // unexpected characters can make the request or the reply fail, which leads to
                // null.
                string requestUrl = $"https://api.telegram.org/bot{token}/getUpdates";
                http.ExecGet(requestUrl);

                // Any status other than 200, for example a rejected token, counts as failure.
                if (http.ResponseCode != 200)
                {
                    return null;
                }

                TelegramUpdateResponse responseContent = JsonHelper.Deserialize<TelegramUpdateResponse>(http.ResponseContent);

                // Fails when "ok" is not true or the update list is empty; a reply with no
                // "result" array throws here and the catch below returns null.
                if (responseContent?.Ok != true || responseContent.Result.Length == 0)
                {
                    return null;
                }

                // Only the first pending update is used. For example, if it is a message whose
                // chat has id 12345, the method returns "12345".
                var firstResult = responseContent?.Result[0];
                
                if (firstResult == null)
                {
                    return null;
                }

                var message = firstResult.Message;

                if(message == null)
                {
                    return null;
                }
                
                var chat = message.Chat;
                
                if(chat == null)
                {
                    return null;
                }
                
                var id = chat.Id;

                // The numeric id is formatted as plain digits, keeping the minus sign of a
                // negative id.
                return id.ToString();
            }
            catch (Exception)
            {
                // Any exception, including a JSON parse error, is reported as null so the caller
                // shows its failure message.
                return null;
            }
        }

        /// <summary>
        /// 重置Telegram的设置按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetTelegramButton_Click(object sender, RoutedEventArgs e)
        {
            ChatIdStatusText.Text = string.Empty;
            // Reset restores the stored token but leaves the chat ID empty; saving afterwards
            // fetches the chat ID from Telegram again.
            TelegramAPI = _globalData.TelegramAPI;
            TelegramChatID = string.Empty;
            SaveTelegramButton.IsEnabled = true;
        }

        /// <summary>
        /// 清除Telegram设置按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearTelegramButton_Click(object sender, RoutedEventArgs e)
        {
            /*清除设置*/
            ChatIdStatusText.Text = string.Empty;
            TelegramAPI = string.Empty;
            // With the token cleared, the next save takes the empty-token path and erases the
            // stored Telegram settings.
            TelegramChatID = string.Empty;
            /*使保存按钮可用*/
            SaveTelegramButton.IsEnabled = true;
        }

        /// <summary>
        /// Telegram API文本框内容被变更事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TelegramApiTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any change to the token box, typed or programmatic, enables Save.
            SaveTelegramButton.IsEnabled = true;
        }

        #region 用于序列化和反序列化JSON的类

        /// <summary>
        /// These nested classes map the snake_case JSON of a getUpdates reply, keeping only the
        /// fields that are read or mapped here.
        /// </summary>
        private class TelegramUpdateResponse
        {
            [JsonProperty("ok")]
            public bool Ok { get; set; }

            [JsonProperty("result")]
            public TelegramUpdate[] Result { get; set; }
        }
        
        private class TelegramUpdate
        {
            [JsonProperty("update_id")]
            public long UpdateId { get; set; }

            [JsonProperty("message")]
            public TelegramMessage Message { get; set; }
        }
        
        private class TelegramMessage
        {
            [JsonProperty("message_id")]
            public long MessageId { get; set; }

            [JsonProperty("chat")]
            public TelegramChat Chat { get; set; }
        }
        
        private class TelegramChat
        {
            [JsonProperty("id")]
            public long Id { get; set; }
        }

        #endregion
    }
}
