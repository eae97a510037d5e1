/*
 * Builds and sends one HTTP request from state kept on the instance (headers, key/value or raw
 * body data, body format and target URI), then records status, headers, body text and elapsed time
 * in the response properties. Callers add data with WithData or SetData, choose a body format with
 * AsForm or AsJson, and call an Exec method. ExecUri clears the last response, builds an
 * HttpWebRequest through CreateHttpRequest and reads the reply. For GET the data is appended to
 * the URI by GetRequestUri; for other methods it is written into the request body. Request state
 * persists between calls until one of the Reset methods clears it, and exceptions thrown while
 * sending are caught and their messages placed in ResponseContent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using WebUrl35.Helper;
using EvbeLia.JsonSupport;


namespace WebUrl35
{
    public class HttpAgent
    {
        /// <summary>
        /// Header name to value; setting a name again replaces its value, and names are matched
        /// case-sensitively by the default dictionary comparer.
        /// </summary>
        private IDictionary<string, string> _headers = new Dictionary<string, string>();
        private IDictionary<string, IList<TempFile>> _upload = new Dictionary<string, IList<TempFile>>();
        /// <summary>
        /// Each key keeps every value given to it, so WithData("a","1") followed by
        /// WithData("a","2") sends a=1&amp;a=2.
        /// </summary>
        private IDictionary<string, IList<string>> _data = new Dictionary<string, IList<string>>();
        /// <summary>
        /// Raw body text from SetData; when it is non-empty it takes precedence over _data and
        /// makes WithData throw.
        /// </summary>
        private string _customized_data = "";
        /// <summary>
        /// Only affects non-GET requests that carry key/value data and no raw text.
        /// </summary>
        private bool _use_json_content = false;
        /// <summary>
        /// Used to encode the query string and the request body bytes and to decode the response
        /// body.
        /// </summary>
        public Encoding Encoding { get; set; } = Encoding.UTF8;
        /// <summary>
        /// Read by IgnoreSSLCertificat; when true, certificate errors are tolerated only for
        /// requests whose scheme, host and port match Uri.
        /// </summary>
        public bool IgnoreSSLErrors { get; set; } = false;

        /// <summary>
        /// Timeout is in seconds and is multiplied by 1000 when the request is built, so the
        /// default of 100 becomes 100000 ms.
        /// </summary>
        public HttpAgent(string uri = "", int timeout = 100)
        {
            this.Uri = uri;
            this.Timeout = timeout;
        }
        #region 
        public string Uri { get; set; }
        public int Timeout { get; set; }
        /// <summary>
        /// True when raw text is set or at least one key has been added through WithData.
        /// </summary>
        public bool HasData { get { return !String.IsNullOrEmpty(this._customized_data) || this._data != null && this._data.Any(); } }
        public bool HasUri { get { return !String.IsNullOrEmpty(this.Uri); } }
        /// <summary>
        /// Rebuilt from _data on every read, so it always reflects the current values.
        /// </summary>
        public string QueryString { get { return ParseQueryString(this._data); } }
        public bool IsResponseSuccess { get; private set; }
        /// <summary>
        /// Stays -1 after ResetResponse until a response arrives, and remains -1 when a request
        /// fails without any HTTP response.
        /// </summary>
        public int ResponseCode { get; private set; }
        public string ResponseContent { get; private set; }
        public WebHeaderCollection ResponseHeaders { get; private set; }
        /// <summary>
        /// Covers building the request, including writing the body, as well as reading the
        /// response.
        /// </summary>
        public TimeSpan ResponseTime { get; private set; }
        public void WithData(string key, string value)
        {
            // Raw text and key/value data cannot be mixed; this throws InvalidDataException once
            // SetData has stored non-empty text.
            if (!String.IsNullOrEmpty(_customized_data))
                throw new InvalidDataException("無法在使用SetData 方法時同時使用 WithData 方法");

            if (!this._data.ContainsKey(key))
                this._data.Add(key, new List<string>());

            IList<string> i = this._data[key];
            i.Add(value);
        }
        public void SetData(string data)
        {
            // Key/value data is discarded so that only the raw text is sent; passing an empty
            // string leaves both empty and HasData false.
            this._data.Clear();
            this._customized_data = data;
        }
        public void ResetData()
        {
            this._data.Clear();
            this._customized_data = "";
        }
        public void ResetFile()
        {
            this._upload.Clear();
        }
        public void AsForm()
        {
            this._use_json_content = false;
        }
        public void AsJson()
        {
            this._use_json_content = true;
        }
        public void WithHeader(HttpRequestHeader header, string value)
        {
            String i = GetHeaderName(header);
            this.WithHeader(i, value);
        }
        /// <summary>
        /// Inserts a hyphen before every uppercase letter after the first, turning IfModifiedSince
        /// into If-Modified-Since and UserAgent into User-Agent.
        /// </summary>
        private static string GetHeaderName(HttpRequestHeader header)
        {
            StringBuilder name = new StringBuilder();
            foreach (char c in header.ToString())
            {
                if (Char.IsUpper(c) && name.Length > 0)
                    name.Append('-');
                name.Append(c);
            }
            return name.ToString();
        }
        public void WithHeader(string header, string value)
        {
            if (this._headers.ContainsKey(header))
                this._headers[header] = value;
            else
                this._headers.Add(header, value);
        }
        public void RemoveHeader(HttpRequestHeader header)
        {
            String i = GetHeaderName(header);
            this.RemoveHeader(i);
        }
        public void RemoveHeader(string header)
        {
            if (this._headers.ContainsKey(header))
                this._headers.Remove(header);
        }
        public void ResetHeader()
        {
            this._headers.Clear();
        }
        /// <summary>
        /// Clears headers, data and files but keeps Uri and the last response.
        /// </summary>
        public void ResetRequest()
        {
            this.ResetHeader();
            this.ResetData();
            this.ResetFile();
        }
        public void ResetUri()
        {
            this.Uri = null;
        }
        public void Reset()
        {
            this.ResetUri();
            this.ResetRequest();
            this.ResetResponse();
        }
        /// <summary>
        /// Sentinel values mean no response yet: code -1, null headers and content, and
        /// TimeSpan.MinValue.
        /// </summary>
        private void ResetResponse()
        {
            this.IsResponseSuccess = false;
            this.ResponseHeaders = null;
            this.ResponseCode = -1;
            this.ResponseContent = null;
            this.ResponseTime = TimeSpan.MinValue;
        }
        #endregion
        private string ParseJsonContentString(IDictionary<string, IList<string>> dic)
        {
            // 參數不為陣列的格式
            if (!dic.Any(p => p.Value.Count() > 1))
                return JsonHelper.Serialize(dic.ToDictionary(k => k.Key, v => v.Value.FirstOrDefault()));

            return JsonHelper.Serialize(dic);
        }
        private string ParseQueryString(IDictionary<string, IList<string>> dic)
        {
            System.Text.StringBuilder str = new System.Text.StringBuilder();
            // An empty parsed collection is used because its ToString URL-encodes names and values
            // with this.Encoding, so a=[1,2] and b=["x y"] give a=1&a=2&b=x+y.
            NameValueCollection _o = HttpUtility.ParseQueryString(String.Empty, this.Encoding);
            foreach (KeyValuePair<string, IList<string>> i in dic)
            {
                foreach (string z in i.Value)
                    _o.Add(i.Key, z);
            }
            return _o.ToString();
        }
        /// <summary>
        /// Everything on the request, including ContentType and headers, is set before the request
        /// stream is opened, because HttpWebRequest rejects header changes after GetRequestStream.
        /// </summary>
        private HttpWebRequest CreateHttpRequest(HttpMethod method)
        {
            string uri = this.GetRequestUri(method);
            Uri _uri = new Uri(uri);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_uri);
            // Default for requests without a body; the branches below override it when a body is
            // written.
            request.ContentType = "application/x-www-form-urlencoded";
            // The enum name is upper-cased, so Post becomes POST.
            request.Method = method.ToString().ToUpper();
            request.Timeout = this.Timeout * 1000;

            if (this._headers.Any()) SetHeaderValue(request.Headers, this._headers);

            // GET never carries a body, because its data has already been placed in the URI by
            // GetRequestUri.
            if (!method.Equals(HttpMethod.Get) && this.HasData)
            {
                string data;

                // Raw text wins over the AsJson setting and is always sent as text/plain.
                if (!String.IsNullOrEmpty(_customized_data))
                {
                    request.ContentType = "text/plain";
                    data = _customized_data;
                }
                else if (this._use_json_content)
                {
                    request.ContentType = "application/json";
                    data = ParseJsonContentString(_data);
                }
                else
                {
                    request.ContentType = "application/x-www-form-urlencoded";
                    data = this.QueryString;

                }
                TransportContext _t;
                using (Stream writer = request.GetRequestStream(out _t))
                {
                    byte[] requestBytes = this.Encoding.GetBytes(data);
                    writer.Write(requestBytes, 0, requestBytes.Length);
                    writer.Flush();
                }

            }
            return request;
        }

        /// <summary>
        /// Values are written into WebHeaderCollection's non-public InnerCollection found by
        /// reflection rather than through the public indexer. If that property is missing on the
        /// running framework, no headers are applied and no error is raised.
        /// </summary>
        private static void SetHeaderValue(WebHeaderCollection header, IDictionary<string, string> dic)
        {
            PropertyInfo _Property = typeof(WebHeaderCollection).GetProperty("InnerCollection",
                BindingFlags.Instance | BindingFlags.NonPublic);

            if (_Property != null)
            {
                NameValueCollection value = _Property.GetValue(header, null) as NameValueCollection;
                foreach (KeyValuePair<string, string> i in dic)
                    value[i.Key] = i.Value;
            }
        }

        public string GetRequestUri(HttpMethod method = HttpMethod.Get)
        {
            if (!this.HasUri)
                throw new NullReferenceException("無法取得資訊 Uri");
            
            string uri = this.Uri;

            // Add data to url.
            if (method.Equals(HttpMethod.Get) && this._data != null && this._data.Any())
            {
                if (uri.Contains("?"))
                    uri = uri + "&" + this.QueryString;
                else
                    uri = uri + "?" + this.QueryString;
            }
            return uri;
        }

        private void ExecUri(HttpMethod method)
        {
            // Clears the previous call's values so that none of them survive a failed request.
            this.ResetResponse();
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                // The handler is attached to the process-wide ServicePointManager for this call
                // only and detached in the finally block.
                ServicePointManager.ServerCertificateValidationCallback += IgnoreSSLCertificat;
                // Assigns rather than adds flags, so any protocol setting made elsewhere in the
                // process is replaced with TLS 1.0, 1.1 and 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                    SecurityProtocolType.Tls11 |
                    SecurityProtocolType.Tls12;

                HttpWebRequest request = CreateHttpRequest(method);

                // GetResponse throws WebException for 4xx and 5xx statuses, which is why the catch
                // below reads the status too.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    this.ResponseHeaders = response.Headers;
                    this.ResponseCode = (int)response.StatusCode;
                    this.IsResponseSuccess = HttpHelper.IsSuccessStatusCode(this.ResponseCode);

                    using (StreamReader sr = new StreamReader(response.GetResponseStream(), this.Encoding))
                    {
                        this.ResponseContent = sr.ReadToEnd();
                    }
                }
            }
            catch (WebException wex)
            {
                // 2019/4/23 修正WebException為回應4xx時會Access Denied
                HttpWebResponse response = wex.Response as HttpWebResponse;

                if (response == null)
                {
                    this.ResponseContent = wex.Message;
                }
                else
                {
                    this.ResponseHeaders = response.Headers;
                    this.ResponseCode = (int)response.StatusCode;
                    this.IsResponseSuccess = HttpHelper.IsSuccessStatusCode(this.ResponseCode);

                    using (StreamReader sr = new StreamReader(response.GetResponseStream(), this.Encoding))
                    {
                        this.ResponseContent = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures before any request is sent, such as a missing or malformed Uri,
                // and stores only their message.
                this.ResponseContent = ex.Message;
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback -= IgnoreSSLCertificat;
            }
            // Elapsed time is recorded whether the call succeeded or failed.
            watch.Stop();
            this.ResponseTime = watch.Elapsed;
        }

        private bool IgnoreSSLCertificat(object sender, X509Certificate certificate,
            X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            HttpWebRequest request = sender as HttpWebRequest;
            if (request == null)
                return false;

            if (!this.IgnoreSSLErrors || !this.HasUri)
                return false;

            Uri target;
            if (!System.Uri.TryCreate(this.Uri, UriKind.Absolute, out target))
                return false;

            return System.Uri.Compare(request.RequestUri, target, UriComponents.SchemeAndServer,
                UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }
        #region Exec commands
        public void ExecGet()
        {
            this.ExecUri(HttpMethod.Get);
        }
        /// <summary>
        /// Each overload taking a URI stores it in Uri, so later calls without a URI reuse it.
        /// </summary>
        public void ExecGet(string uri)
        {
            this.Uri = uri;
            this.ExecGet();
        }
        public void ExecPost()
        {
            this.ExecUri(HttpMethod.Post);
        }
        public void ExecPost(string uri)
        {
            this.Uri = uri;
            this.ExecPost();
        }
        public void ExecPut()
        {
            this.ExecUri(HttpMethod.Put);
        }
        public void ExecPut(string uri)
        {
            this.Uri = uri;
            this.ExecPut();
        }
        public void ExecDelete()
        {
            this.ExecUri(HttpMethod.Delete);
        }
        public void ExecDelete(string uri)
        {
            this.Uri = uri;
            this.ExecDelete();
        }

        #endregion

        /// <summary>
        /// Holds an in-memory file: its bytes, its name and a MIME type looked up in the registry
        /// from the name's extension. A missing or empty name becomes "Default".
        /// </summary>
        private class TempFile
        {
            private const string _DEFAULT_FILE_NAME = "Default";

            public static TempFile Load(string path)
            {
                FileInfo info = new FileInfo(path);
                // Checked first so that a missing path throws FileNotFoundException carrying the
                // path.
                if (!info.Exists)
                    throw new FileNotFoundException(path);

                return Load(File.ReadAllBytes(path), info.Name);
            }

            public static TempFile Load(Stream stream, string fileName = "")
            {
                if (String.IsNullOrEmpty(fileName))
                    fileName = _DEFAULT_FILE_NAME;

                // Needs a seekable stream, because Length is used to size the buffer and the
                // stream is rewound to the start after reading.
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                stream.Seek(0, SeekOrigin.Begin);
                return Load(bytes, fileName);
            }

            public static TempFile Load(byte[] bytes, string fileName = "")
            {
                if (String.IsNullOrEmpty(fileName))
                    fileName = _DEFAULT_FILE_NAME;

                FileInfo info = new FileInfo(fileName);
                TempFile _out = new TempFile()
                {
                    Bytes = bytes,
                    FileName = fileName,
                    MimeType = MIMEHelper.GetMimeType(info.Extension)
                };
                return _out;
            }
            // Private constructor.
            private TempFile() { }

            public string Key { get; set; }
            public string FileName { get; private set; }
            public byte[] Bytes { get; private set; }
            /// <summary>
            /// Reports 0 when Bytes is null.
            /// </summary>
            public long size { get { return Bytes == null ? 0 : this.Bytes.Length; } }
            public string MimeType { get; private set; }
        }
    }
}
