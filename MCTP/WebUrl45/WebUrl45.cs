/*
 * Builds and sends one HTTP request at a time from state kept on an HttpAgent instance, then
 * stores the outcome in its Response* properties. Callers queue headers, form values and upload
 * files through the With* methods, pick a body format with AsForm, AsFormUrlEncoded or AsJson, and
 * then call an Exec* method; every Exec* variant ends in ExecUriAsync. That method clears the
 * previous response and has CreateHttpRequest build the message: a query string for GET, or a body
 * from CreateHttpContent for other methods. It then sends the message through a new HttpClient and
 * records status code, content headers, bytes, text and elapsed time. Queued request state stays
 * in place across calls until a Reset method clears it, so one instance can resend the same
 * request. MIMEHelper maps file extensions and media types through the Windows registry, both for
 * upload content types and for PossibleExtension.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using WebUrl45.Helper;

namespace WebUrl45
{
    /// <summary>
    /// Each Exec* call overwrites the Response* properties left by the previous call. Queued
    /// headers, data and files are reused by every later call until ResetHeader, ResetData,
    /// ResetFile, ResetRequest or Reset clears them.
    /// </summary>
    public class HttpAgent
    {
        #region props

        /// <summary>
        /// 取得Uri，或是指定Uri
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// HttpResponse回傳的Status Code
        /// </summary>
        public int ResponseCode { get; private set; }

        /// <summary>
        /// HttpResponse讀取的字串內容
        /// </summary>
        public string ResponseContent { get; private set; }

        /// <summary>
        /// HttpResponse讀取的Bytes
        /// </summary>
        public Byte[] ResponseBytes { get; private set; }

        /// <summary>
        /// HttpResponse回傳的檔頭資訊
        /// </summary>
        public HttpContentHeaders ResponseHeaders { get; private set; }

        /// <summary>
        /// QueryString用問號接在後面
        /// </summary>
        public string QueryString
        {
            get
            {
                string content = string.Empty;
                if (_data != null && _data.Count > 0)

                    if (HasUri && Uri.Contains("?")) content += "&" + ParseUriString(_data);
                    else content += "?" + ParseUriString(_data);

                return content;
            }
        }

        /// <summary>
        /// 是否存在自訂Header
        /// </summary>
        private IDictionary<string, string> _headers = new Dictionary<string, string>();
        /// <summary>
        /// 是否存上傳檔案
        /// </summary>
        private IDictionary<string, IList<UploadFile>> _upload = new Dictionary<string, IList<UploadFile>>();
        /// <summary>
        /// 是否存在資料
        /// </summary>
        private IDictionary<string, IList<string>> _data = new Dictionary<string, IList<string>>();
        /// <summary>
        /// 預設使用Http FormData
        /// </summary>
        private EHttpContent _http_content = EHttpContent.MultipartFormData;

        /// <summary>
        /// 是否存在資料
        /// </summary>
        public bool HasData
        {
            get
            {
                return _data != null && _data.Count > 0;
            }
        }

        /// <summary>
        /// 是否存在Uri
        /// </summary>
        public bool HasUri
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Uri);
            }
        }

        /// <summary>
        /// Http response 耗時
        /// </summary>
        public TimeSpan ResponseTime { get; private set; }

        /// <summary>
        /// 是否存在檔案
        /// </summary>
        public bool HasFile
        {
            // A key is only added to _upload together with a file, so any entry means at least one
            // file is queued.
            get { return _upload.Count != 0; }
        }

        /// <summary>
        /// PossibleExtension可能副檔名
        /// </summary>
        public string PossibleExtension
        {
            // Reads the media type from the last response's content headers. Before any request,
            // or after a timeout, ResponseHeaders is null and this throws; it also throws when the
            // response had no Content-Type. An unknown media type gives an empty string.
            get { return MIMEHelper.GetDefaultExtension(ResponseHeaders.ContentType.MediaType); }
        }

        #endregion

        #region http request

        /// <summary>
        /// 連線與取得內容
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        private async Task ExecUriAsync(HttpMethod method)
        {
            // Clearing first means a timeout leaves no stale body or headers from an earlier call,
            // and ResponseCode reads -1 until a response arrives.
            ResetResponse();

            // ResponseTime is only set after the try block finishes. If an exception other than
            // TaskCanceledException escapes, ResponseTime keeps its previous value.
            var start = DateTime.Now;
            try
            {
                var request = CreateHttpRequest(method);

                HttpClient http = new HttpClient();
                // Timeout is in seconds and defaults to 100. HttpClient rejects a zero or negative
                // timeout with ArgumentOutOfRangeException, which is not caught here.
                http.Timeout = TimeSpan.FromSeconds(Timeout);
                // The validation callback lives in static, process-wide ServicePointManager state.
                // It is attached just before sending and detached in finally, so it stays
                // registered only while this call runs, even when the send throws.
                ServicePointManager.ServerCertificateValidationCallback += IgnoreSSLCertificat;
                var response = await http.SendAsync(request);

                if (response != null)
                {
                    // These are the content headers only, such as Content-Type and Content-Length,
                    // not general response headers.
                    ResponseHeaders = response.Content.Headers;
                    ResponseCode = (int)response.StatusCode;
                    // Only a 2xx status reads the body. The raw bytes go to ResponseBytes, and
                    // ResponseContent holds them decoded with the Encoding property, which is
                    // UTF-8 unless changed.
                    if (response.IsSuccessStatusCode)
                    {
                        var bytes = response.Content.ReadAsByteArrayAsync().Result;
                        ResponseBytes = bytes;
                        ResponseContent = Encoding.GetString(bytes);
                    }
                    else
                    {
                        // For a non-success status the body is not read. ResponseBytes stays null,
                        // ResponseCode keeps the server's status, and ResponseContent holds the
                        // text form of the request message that was sent.
                        ResponseContent = response.RequestMessage.ToString();
                    }
                }
            }
            catch (TaskCanceledException e)
            {
                // HttpClient reports its timeout as TaskCanceledException, which is mapped here to
                // 408 with the exception message as content. Any other exception reaches the
                // caller after the finally block runs.
                ResponseCode = 408;
                ResponseContent = e.Message;
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback -= IgnoreSSLCertificat;
            }

            var end = DateTime.Now;
            ResponseTime = end - start;
        }

        /// <summary>
        /// 忽略非https的ssl錯誤
        /// </summary>
        private bool IgnoreSSLCertificat(Object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None) return true;
            // 忽略自簽署的錯誤
            var web = sender as HttpWebRequest;
            // absolute stays null for any other sender, and the web null check comes first in the
            // condition below, so it is never dereferenced in that case.
            var absolute = web != null ? web.RequestUri.AbsoluteUri : null;

            if (web != null && HasUri && absolute.Contains(Uri) && IgnoreSSLErrors) return true;

            return false;
        }

        /// <summary>
        /// Timeout連線超時秒數
        /// </summary>
        public int Timeout { get; set; } = 100;

        /// <summary>
        /// Encoding編碼方式預設UTF8
        /// </summary>
        public Encoding Encoding { get; set; } = Encoding.UTF8;

        /// <summary>
        /// IgnoreSSLErrors是否忽略https的ssl驗證
        /// </summary>
        public bool IgnoreSSLErrors { get; set; } = false;

        /// <summary>
        /// GET 請求
        /// </summary>
        /// <returns></returns>
        public async Task ExecGetAsync()
        {
            await ExecUriAsync(HttpMethod.Get);
        }

        /// <summary>
        /// GET 請求
        /// </summary>
        public void ExecGet()
        {
            // The synchronous wrappers run the async call on a thread-pool thread and block until
            // it finishes. Any exception surfaces from Wait wrapped in an AggregateException.
            var task = Task.Run(() => ExecGetAsync());
            task.Wait();
        }

        /// <summary>
        /// GET 請求
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public async Task ExecGetAsync(string uri)
        {
            // The uri overloads store the address in Uri, so later parameterless calls keep using
            // it.
            Uri = uri;
            await ExecGetAsync();
        }

        /// <summary>
        /// GET 請求
        /// </summary>
        /// <param name="uri"></param>
        public void ExecGet(string uri)
        {
            Uri = uri;
            ExecGet();
        }

        /// <summary>
        /// POST 請求
        /// </summary>
        /// <returns></returns>
        public async Task ExecPostAsync()
        {
            await ExecUriAsync(HttpMethod.Post);
        }

        /// <summary>
        /// POST 請求
        /// </summary>
        public void ExecPost()
        {
            // Same blocking pattern as ExecGet.
            var task = Task.Run(() => ExecPostAsync());
            task.Wait();
        }

        /// <summary>
        /// POST 請求
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public async Task ExecPostAsync(string uri)
        {
            Uri = uri;
            await ExecPostAsync();
        }

        /// <summary>
        /// POST 請求
        /// </summary>
        /// <param name="uri"></param>
        public void ExecPost(string uri)
        {
            Uri = uri;
            ExecPost();
        }

        /// <summary>
        /// PUT 請求
        /// </summary>
        /// <returns></returns>
        public async Task ExecPutAsync()
        {
            await ExecUriAsync(HttpMethod.Put);
        }

        /// <summary>
        /// PUT 請求
        /// </summary>
        /// <returns></returns>
        public void ExecPut()
        {
            var task = Task.Run(() => ExecPutAsync());
            task.Wait();
        }

        /// <summary>
        /// PUT 請求
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public async Task ExecPutAsync(string uri)
        {
            Uri = uri;
            await ExecPutAsync();
        }

        /// <summary>
        /// PUT 請求
        /// </summary>
        /// <param name="uri"></param>
        public void ExecPut(string uri)
        {
            Uri = uri;
            ExecPut();
        }

        /// <summary>
        /// Delete 請求
        /// </summary>
        /// <returns></returns>
        public async Task ExecDeleteAsync()
        {
            await ExecUriAsync(HttpMethod.Delete);
        }

        /// <summary>
        /// Delete 請求
        /// </summary>
        public void ExecDelete()
        {
            var task = Task.Run(() => ExecDeleteAsync());
            task.Wait();
        }

        /// <summary>
        /// Delete 請求
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public async Task ExecDeleteAsync(string uri)
        {
            Uri = uri;
            await ExecDeleteAsync();
        }

        /// <summary>
        /// Delete 請求
        /// </summary>
        /// <param name="uri"></param>
        public void ExecDelete(string uri)
        {
            Uri = uri;
            ExecDelete();
        }

        /// <summary>
        /// 重置response結果
        /// </summary>
        private void ResetResponse()
        {
            // -1 marks that no response has been received for the current call.
            ResponseCode = -1;
            ResponseHeaders = null;
            ResponseContent = null;
            ResponseBytes = null;
        }

        /// <summary>
        /// If any key holds several values, every key is serialized as an array, including
        /// single-value keys. Example: a=[1], b=[2, 3] gives {"a":["1"],"b":["2","3"]}, while a=[1]
        /// alone gives {"a":"1"}. An empty dictionary gives "{}".
        /// </summary>
        private string ParseJsonString(IDictionary<string, IList<string>> dic)
        {
            //如果字典中有同key多個value，序列化為陣列
            if (dic.Any(p => p.Value.Count() > 1)) return JsonConvert.SerializeObject(dic);
            else return JsonConvert.SerializeObject(dic.ToDictionary(k => k.Key, v => v.Value.First()));
        }

        public string ParseUriString(IDictionary<string, IList<string>> dic)
        {
            // The delimiter is empty for the first pair and '&' afterwards. Example: a=[1, 2],
            // b=[3] gives "a=1&a=2&b=3", and an empty dictionary gives an empty string.
            string delimitor = "";
            var builder = new StringBuilder();
            foreach (var item in dic)
            {
                foreach (var value in item.Value)
                {
                    builder.AppendFormat("{0}{1}={2}", delimitor, item.Key, System.Uri.EscapeDataString(value));
                    delimitor = "&";
                }
            }

            return builder.ToString();
        }

        private HttpRequestMessage CreateHttpRequest(HttpMethod method)
        {
            // Uri must be set before any Exec* call. The address must be absolute, because new
            // System.Uri throws UriFormatException for relative or malformed strings.
            if (!HasUri) throw new ArgumentNullException("無法取得變數Uri");
            if (method == null) throw new ArgumentNullException("無法取得變數method");

            string uri = Uri;

            // Only GET carries the queued data in the URL, as the QueryString suffix.
            if (method.Equals(HttpMethod.Get)) uri += QueryString;

            var request = new HttpRequestMessage()
            {
                Method = method,
                RequestUri = new System.Uri(uri)
            };

            // Headers are added to the request, not to its content. HttpRequestHeaders.Add refuses
            // names that HttpClient treats as content headers, such as Content-Type, by throwing
            // InvalidOperationException.
            if (_headers.Count > 0)
            {
                foreach (var item in _headers)
                    request.Headers.Add(item.Key.ToString(), item.Value);
            }

            // A GET never gets a body, so queued files are not sent with GET. Other methods carry
            // a body only when data or files are queued.
            if (!method.Equals(HttpMethod.Get) && (HasData || HasFile))
                request.Content = CreateHttpContent();

            return request;
        }

        private HttpContent CreateHttpContent()
        {
            // The url-encoded and JSON formats return early and leave out queued files. Only the
            // multipart format, which is the default, includes them.
            switch (_http_content)
            {
                case EHttpContent.FormUrlEncodedContent:
                    List<KeyValuePair<string, string>> keyValue = new List<KeyValuePair<string, string>>();
                    if (HasData)
                    {
                        foreach (var item in _data)
                        {
                            foreach (var value in item.Value) keyValue.Add(new KeyValuePair<string, string>(item.Key, value));
                        }
                    }
                    // Each value of a repeated key becomes its own pair. With no data this sends
                    // an empty form body, which happens when only files are queued.
                    return new FormUrlEncodedContent(keyValue);
                case EHttpContent.Json:
                    // The JSON body is always UTF-8, whatever the Encoding property holds. If only
                    // files are queued, _data is empty and the body is "{}".
                    return new StringContent(ParseJsonString(_data), Encoding.UTF8, "application/json");
            }

            // In the multipart body, file parts come first in key order, followed by the data
            // values.
            var multipart = new MultipartFormDataContent();

            if (HasFile)
            {
                foreach (var item in _upload)
                {
                    foreach (UploadFile file in item.Value)
                    {
                        // Each file becomes a stream part over its in-memory bytes. Content-Type
                        // is set only when the MIME lookup found a type. The part's file name is
                        // URL-encoded, so "my file.txt" is sent as "my+file.txt".
                        var bytecontent = new StreamContent(new MemoryStream(file.Bytes));
                        if (!string.IsNullOrWhiteSpace(file.MimeType)) bytecontent.Headers.ContentType = new MediaTypeHeaderValue(file.MimeType);
                        multipart.Add(bytecontent, item.Key, WebUtility.UrlEncode(file.FileName));
                    }
                }
            }

            if (HasData)
            {
                foreach (var item in _data)
                {
                    foreach (var value in item.Value)
                        multipart.Add(new StringContent(value), item.Key);
                }
            }

            return multipart;
        }

        #endregion

        #region Uri,Request

        /// <summary>
        /// 輸入Uri
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="timeout"></param>
        public HttpAgent(string uri = "", int timeout = 100)
        {
            // A null or empty uri leaves Uri null, so HasUri is false until an address is
            // assigned.
            if (!string.IsNullOrEmpty(uri))
            {
                Uri = uri;
            }

            Timeout = timeout;
        }

        /// <summary>
        /// 新增參數欄位
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void WithData(string key, string value)
        {
            // Values accumulate per key in insertion order. Calling this twice with the same key
            // sends that parameter twice instead of replacing it.
            if (!_data.ContainsKey(key)) _data.Add(key, new List<string>());
            IList<string> list = _data[key];
            list.Add(value);
        }

        /// <summary>
        /// 新增上傳一個檔案
        /// </summary>
        /// <param name="key">欄位</param>
        /// <param name="path">檔案路徑</param>
        public void WithFile(string key, string path)
        {
            // The whole file is read into memory at this call, so later changes to the file on
            // disk are not sent.
            UploadFile file = UploadFile.Load(path);
            WithFile(key, file);
        }

        /// <summary>
        /// 新增一個上傳檔案
        /// </summary>
        /// <param name="key">欄位</param>
        /// <param name="stream">檔案內容</param>
        /// <param name="file_name">預設的檔案名稱</param>
        public void WithFile(string key, Stream stream, string file_name = "")
        {
            UploadFile file = UploadFile.Load(stream, file_name);
            WithFile(key, file);
        }

        /// <summary>
        /// 新增上傳檔案
        /// </summary>
        /// <param name="bytes">檔案內容</param>
        /// <param name="file_name">預設的檔案名稱</param>
        /// <param name="key">欄位</param>
        public void WithFile(string key, byte[] bytes, string file_name = "")
        {
            UploadFile file = UploadFile.Load(bytes, file_name);
            WithFile(key, file);
        }

        private void WithFile(string key, UploadFile upload)
        {
            // Files accumulate per key like data values do, so several files can share one form
            // field.
            if (!_upload.ContainsKey(key)) _upload.Add(key, new List<UploadFile>());
            IList<UploadFile> list = _upload[key];
            list.Add(upload);
        }

        /// <summary>
        /// 清空上傳檔案資訊
        /// </summary>
        public void ResetFile()
        {
            _upload.Clear();
        }

        /// <summary>
        /// 清空參數資訊
        /// </summary>
        public void ResetData()
        {
            _data.Clear();
        }

        /// <summary>
        /// 使用 application/x-www-form-urlencoded格式
        /// </summary>
        public void AsFormUrlEncoded()
        {
            _http_content = EHttpContent.FormUrlEncodedContent;
        }

        /// <summary>
        /// 使用http form格式
        /// </summary>
        public void AsForm()
        {
            _http_content = EHttpContent.MultipartFormData;
        }

        /// <summary>
        /// 使用json格式
        /// </summary>
        public void AsJson()
        {
            _http_content = EHttpContent.Json;
        }

        /// <summary>
        /// 輸入標頭檔
        /// </summary>
        /// <param name="header"></param>
        /// <param name="value"></param>
        public void WithHeader(System.Net.HttpRequestHeader header, string value)
        {
            var key = HeaderName(header);
            WithHeader(key, value);
        }

        /// <summary>
        /// Turns an enum name into a header name by inserting a hyphen before every capital letter
        /// after the first character. For example, ContentType becomes "Content-Type" and UserAgent
        /// becomes "User-Agent".
        /// </summary>
        private static string HeaderName(HttpRequestHeader header)
        {
            var name = header.ToString();
            var builder = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i])) builder.Append('-');
                builder.Append(name[i]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// 輸入標頭檔
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void WithHeader(string key, string value)
        {
            // The last value set for a key wins. Keys use the default case-sensitive comparer, so
            // "accept" and "Accept" are kept as separate headers.
            if (_headers.ContainsKey(key))
                _headers[key] = value;
            else
                _headers.Add(key, value);
        }

        /// <summary>
        /// 刪除標頭檔
        /// </summary>
        /// <param name="header"></param>
        public void RemoveHeader(HttpRequestHeader header)
        {
            var key = HeaderName(header);
            RemoveHeader(key);
        }

        /// <summary>
        /// 刪除標頭檔
        /// </summary>
        /// <param name="key"></param>
        public void RemoveHeader(string key)
        {
            if (_headers.ContainsKey(key))
                _headers.Remove(key);
        }

        /// <summary>
        /// 清空標頭檔
        /// </summary>
        public void ResetHeader()
        {
            _headers.Clear();
        }

        /// <summary>
        /// 清空請求資訊
        /// </summary>
        public void ResetRequest()
        {
            // Clears headers, files and data, but keeps Uri, the body format, Timeout, Encoding
            // and IgnoreSSLErrors.
            ResetHeader();
            ResetFile();
            ResetData();
        }

        /// <summary>
        /// 重置連線網址
        /// </summary>
        public void ResetURI()
        {
            Uri = null;
        }

        /// <summary>
        /// 重置請求網址與參數
        /// </summary>
        public void Reset()
        {
            // Reset additionally clears Uri, so an address must be set again before the next Exec*
            // call. The chosen body format is still kept.
            ResetURI();
            ResetRequest();
        }
        #endregion

        /// <summary>
        /// Holds an in-memory copy of an upload together with the file name and the MIME type
        /// looked up from its extension.
        /// </summary>
        private class UploadFile
        {
            /// <summary>
            /// 預設名稱，當沒有輸入名稱時默認為Default
            /// </summary>
            private const string _DEFAULT_FILE_NAME = "Default";

            private UploadFile() { }

            /// <summary>
            /// 從檔案路徑中讀取檔案
            /// </summary>
            /// <param name="path"></param>
            public static UploadFile Load(string path)
            {
                // Throws FileNotFoundException when the path does not exist. FileInfo.Name drops
                // the directory, so only the bare file name is sent and used for the MIME lookup.
                if (!File.Exists(path)) throw new FileNotFoundException(path);
                var file_info = new FileInfo(path);
                return Load(File.ReadAllBytes(path), file_info.Name);
            }

            /// <summary>
            /// 從檔案流中讀取檔案
            /// </summary>
            /// <param name="stream"></param>
            /// <param name="file_name">當沒有輸入名稱時默認為Default</param>
            public static UploadFile Load(Stream stream, string file_name = "")
            {
                // A blank name falls back to "Default", which has no extension to look up a MIME
                // type from.
                if (string.IsNullOrWhiteSpace(file_name)) file_name = _DEFAULT_FILE_NAME;

                // The stream must support Length and Seek; bytes are read from the start
                // and the stream is then rewound to the start for the caller.
                stream.Seek(0, SeekOrigin.Begin);
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                stream.Seek(0, SeekOrigin.Begin);

                return Load(bytes, file_name);
            }

            /// <summary>
            /// 從bytes中讀取檔案
            /// </summary>
            /// <param name="bytes"></param>
            /// <param name="file_name">檔名:副檔名</param>
            public static UploadFile Load(byte[] bytes, string file_name = "")
            {
                if (string.IsNullOrWhiteSpace(file_name)) file_name = _DEFAULT_FILE_NAME;
                // FileInfo is used only to take the extension; for example "report.pdf" gives
                // ".pdf". The name does not need to exist on disk.
                var fileinfo = new FileInfo(file_name);

                var file = new UploadFile()
                {
                    Bytes = bytes,
                    FileName = file_name,
                    MimeType = MIMEHelper.GetMimeType(fileinfo.Extension),
                };

                return file;
            }

            public string Key { get; set; }
            public string FileName { get; private set; }
            public byte[] Bytes { get; private set; }
            public long Size { get { return (Bytes == null) ? 0 : Bytes.Length; } }
            public string MimeType { get; private set; }
        }

        /// <summary>
        /// http content格式
        /// </summary>
        private enum EHttpContent
        {
            /// <summary>
            /// withe file and data , ex: multipart/form-data
            /// </summary>
            MultipartFormData,
            /// <summary>
            /// only data,no file, ex: application/x-www-form-urlencoded
            /// </summary>
            FormUrlEncodedContent,
            /// <summary>
            /// ex: application/json
            /// </summary>
            Json
        }
    }
}

namespace WebUrl45.Helper
{
    /// <summary>
    /// Both lookups read HKEY_CLASSES_ROOT in the Windows registry. Each returns an empty string
    /// when the key or its value is missing.
    /// </summary>
    internal static class MIMEHelper
    {
        public static string GetMimeType(string extension)
        {
            // Accepts an extension with or without the leading dot, so "txt" and ".txt" both open
            // HKEY_CLASSES_ROOT\.txt. A null extension throws here.
            if (!extension.StartsWith("."))
                extension = "." + extension;

            string result;
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(extension, false);
            object value = key != null ? key.GetValue("Content Type", null) : null;
            result = value != null ? value.ToString() : string.Empty;
            return result;
        }

        public static string GetDefaultExtension(string mimeType)
        {
            string result;
            // A media type such as "image/png" opens MIME\Database\Content Type\image/png, and the
            // result is that key's Extension value.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("MIME\\Database\\Content Type\\" + mimeType, false);
            object value = key != null ? key.GetValue("Extension", null) : null;
            result = value != null ? value.ToString() : string.Empty;
            return result;
        }
    }
}
