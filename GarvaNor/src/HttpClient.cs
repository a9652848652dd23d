/*
 * Sends HTTP requests through HttpWebRequest in three layers. Do builds a request, fills its
 * headers through FillHeaders, writes an optional body and returns the live response. PostRaw and
 * GetRaw only fix the method. PostJson, PostForm and Get encode their input and call a raw method.
 * GetResponseString then turns the response into text, and a finally block closes it. SendFile
 * builds a multipart upload by hand on its own request and returns null on any exception; its
 * string overloads pass that null on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace GarvaNor
{
    /// <summary>
    /// 发起HTTP请求的客户端
    /// </summary>
    public class HttpClient
    {
        #region 仅对基础的HTTP进行收发操作的方法

        /// <summary>
        /// 定义默认的响应超时时间（单位：毫秒）
        /// </summary>
        public static int DefaultResponseTimeout { get; } = 10000;

        /// <summary>
        /// 定义默认的读写超时时间（单位：毫秒）
        /// </summary>
        public static int DefaultReadWriteTimeout { get; } = 60000;

        /// <summary>
        /// 定义HTTP的默认编码
        /// </summary>
        public static string DefaultContentEncoding { get; } = "utf-8";

        /// <summary>
        /// HTTP的请求类型: Form表单请求
        /// </summary>
        public static string ContentTypeForm { get; } = "application/x-www-form-urlencoded";

        /// <summary>
        /// HTTP的请求类型: JSON数据请求
        /// </summary>
        public static string ContentTypeJson { get; } = "application/json";

        /// <summary>
        /// HTTP的请求类型: 文件传输请求
        /// </summary>
        public static string ContentTypeMultipart { get; } = "multipart/form-data";

        /// <summary>
        /// 定义HTTP的POST方法名称
        /// </summary>
        public static string MethodPost { get; } = "POST";

        /// <summary>
        /// 定义HTTP的GET方法名称
        /// </summary>
        public static string MethodGet { get; } = "GET";

        /// <summary>
        /// 按照指定的方法、包头信息进行请求响应 （使用通用传参格式）
        /// </summary>
        /// <param name="url">HTTP请求目标URL</param>
        /// <param name="method">POST或GET</param>
        /// <param name="headerKeyValues">需要自定义添加的包头参数等</param>
        /// <param name="contentType">内容类型，在非Null或空时设置ContentType，附加Charset</param>
        /// <param name="contentEncoding">内容编码字符集，在非Null或空时设置ContentType，附加Charset</param>
        /// <param name="body">包体字节数组</param>
        /// <param name="responseTimeout">响应超时时间（单位：毫秒）</param>
        /// <param name="readWriteTimeout">读写超时时间（单位：毫秒）</param>
        /// <returns>HTTP响应结果，需要最终释放资源：response.Close()</returns>
        public static HttpWebResponse Do(string url, string method,
            Dictionary<string, string> headerKeyValues, string contentType, string contentEncoding,
            byte[] body,
            int responseTimeout, int readWriteTimeout)
        {
            //创建请求
            var request = (HttpWebRequest)WebRequest.Create(url);
            // HttpWebRequest.GetResponse throws WebException for a 4xx or 5xx status, so callers
            // of Do see those as exceptions rather than as responses.
            request.Method = method;
            // With KeepAlive off, each request asks the server to close the connection after its
            // response, so no connection is reused between calls.
            request.KeepAlive = false;
            // Timeout bounds the wait for GetRequestStream and GetResponse. ReadWriteTimeout
            // bounds each read or write on the body streams.
            request.Timeout = responseTimeout;
            request.ReadWriteTimeout = readWriteTimeout;

            //填充请求头部
            FillHeaders(request, headerKeyValues, contentType, contentEncoding, body != null ? body.Length : 0);

            //有包体数据则写入
            if (body != null && body.Length > 0)
            {
                // The using block closes the request stream before GetResponse is called, which
                // ends the body. A null or empty body skips this, and no ContentLength is set.
                using (Stream sw = request.GetRequestStream())
                    sw.Write(body, 0, body.Length);
            }

            //返回响应结果
            return (HttpWebResponse)request.GetResponse();
        }
        #endregion

        /// <summary>
        /// 按照指定的方法、包头信息进行请求响应 （使用图片上传格式）
        /// </summary>
        /// <param name="url">HTTP请求目标URL</param>
        /// <param name="method">POST或GET</param>
        /// <param name="headerKeyValues">需要自定义添加的包头参数等</param>
        /// <param name="contentEncoding">内容编码字符集，在非Null或空时设置ContentType，附加Charset</param>
        /// <param name="picPath">上传的图片路径</param>
        /// <param name="body">包体字节数组</param>
        /// <param name="responseTimeout">响应超时时间（单位：毫秒）</param>
        /// <param name="readWriteTimeout">读写超时时间（单位：毫秒）</param>
        /// <returns>HTTP响应结果，需要最终释放资源：response.Close()</returns>
        public static HttpWebResponse SendFile(string url, string method,
            Dictionary<string, string> headerKeyValues, string contentEncoding,
            byte[] body, string picPath,
            int responseTimeout, int readWriteTimeout)
        {
            // The boundary is built from the current tick count in hex, so it changes from call to
            // call.
            string boundary = "---------------" + DateTime.Now.Ticks.ToString("x");
            // The opening boundary line is "--" plus the boundary plus CRLF. The closing line
            // below adds "--" before its CRLF, making it two bytes longer.
            byte[] boundarybytes = Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
            byte[] endbytes = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");
            byte[] crlf = Encoding.ASCII.GetBytes("\r\n");
            HttpWebRequest webRequest = null;
            try
            {
                webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                webRequest.Timeout = responseTimeout;
                webRequest.ReadWriteTimeout = readWriteTimeout;
                webRequest.Method = method;

                // Charset and boundary share one Content-Type header. The same encoding name also
                // turned the JSON text into bytes in the string overload.
                webRequest.ContentType = ContentTypeMultipart + "; charset=" + contentEncoding + "; boundary=" + boundary;

                //填充请求表头
                if (headerKeyValues != null)
                    foreach (var kv in headerKeyValues)
                        webRequest.Headers.Add(kv.Key, kv.Value);

                //若包体包含数据则写入
                FileInfo fi = new FileInfo(picPath);
                // The length must match the bytes written below exactly. They are one boundary
                // line, the body, two CRLFs, the file, one CRLF and the end line. Take a 100-byte
                // body, a 2000-byte file, a 40-byte boundary line and a 42-byte end line: 100 +
                // 2000 + 6 + 40 + 42 = 2188.
                if (body != null && body.Length > 0)
                    webRequest.ContentLength = body.Length + fi.Length + crlf.Length * 3 + boundarybytes.Length + endbytes.Length;
                else
                    webRequest.ContentLength = fi.Length + crlf.Length * 3 + boundarybytes.Length + endbytes.Length;
                // With redirects off, a 3xx reply comes back as the response instead of being
                // followed. GetResponseString then returns null for it, since it is not 2xx.
                webRequest.AllowAutoRedirect = false;
                // Unlike Do, this request lets the connection stay open after the response.
                webRequest.KeepAlive = true;

                //开始上传
                Stream reqStream = webRequest.GetRequestStream();

                // In multipart layout, the bytes between the boundary line and the first empty
                // line are the part's header lines. The body is written in that place, and the two
                // CRLFs after it close that section.
                reqStream.Write(boundarybytes, 0, boundarybytes.Length);
                // A null body writes nothing here, which matches the length counted in the else
                // branch above.
                if (body != null)
                    reqStream.Write(body, 0, body.Length);
                reqStream.Write(crlf, 0, crlf.Length);
                reqStream.Write(crlf, 0, crlf.Length);

                //读入文件，并上传
                using (var fileStream = File.OpenRead(picPath))
                {
                    // The file is copied in 1024-byte chunks, so it is never held in memory whole.
                    byte[] fileBytes = new byte[1024];
                    int fileReadLength = 0;
                    while ((fileReadLength = fileStream.Read(fileBytes, 0, fileBytes.Length)) != 0)
                        reqStream.Write(fileBytes, 0, fileReadLength);
                }
                // This CRLF ends the file data before the closing boundary line.
                reqStream.Write(crlf, 0, crlf.Length);
                reqStream.Write(endbytes, 0, endbytes.Length);
                // Closing the stream finishes the upload; GetResponse then waits for the server's
                // reply.
                reqStream.Close();
                return (HttpWebResponse)webRequest.GetResponse();
            }
            catch (Exception)
            {
                // Any exception, such as a missing file, a timeout or an error status, becomes a
                // null response. Aborting releases an open request stream and its connection.
                webRequest?.Abort();
                // A null return stands for every failure, so callers cannot tell a missing file
                // from a timeout.
                return null;
            }
        }


        #region 发起原始请求，并需要自行解析响应内容的包体

        /// <summary>
        /// 以POST方式请求指定的对象（以HTTPS方式请求指定域名，需要考虑兼容性）
        /// </summary>
        /// <param name="url">HTTP请求目标URL</param>
        /// <param name="headerKeyValues">需要自定义添加的包头参数等</param>
        /// <param name="contentEncoding">内容编码字符集，在非Null或空时设置ContentType，附加Charset</param>
        /// <param name="jsonBody">JSON包体字符串</param>
        /// <param name="responseTimeout">响应超时时间（单位：毫秒）</param>
        /// <param name="readWriteTimeout">读写超时时间（单位：毫秒）</param>
        /// <returns>HTTP响应字符串结果</returns>
        public static string PostJson(string url, Dictionary<string, string> headerKeyValues, string contentEncoding,
            string jsonBody, int responseTimeout, int readWriteTimeout)
        {
            //设置默认编码，转换为二进制数据
            byte[] bytes = null;
            // An empty or null JSON string sends no body, and contentEncoding stays as given. With
            // a null encoding, FillHeaders then sets plain "application/json" without a charset.
            if (!string.IsNullOrEmpty(jsonBody))
            {
                if (string.IsNullOrEmpty(contentEncoding))
                    contentEncoding = DefaultContentEncoding;
                // Encoding.GetEncoding throws ArgumentException for an unknown name, before any
                // request is made.
                var enc = Encoding.GetEncoding(contentEncoding);
                bytes = enc.GetBytes(jsonBody);
            }

            // PostRaw throws on a failed request, so response is never null inside the try below.
            var response = PostRaw(url, headerKeyValues, ContentTypeJson, contentEncoding, bytes,
                responseTimeout, readWriteTimeout);
            try
            {
                // Returns null for a non-2xx status. Otherwise the body is read as text.
                return GetResponseString(response);
            }
            finally
            {
                // Closing in finally frees the connection even when reading the body throws.
                response.Close();
            }
        }

        /// <summary>
        /// 以POST方式请求指定的对象（以HTTPS方式请求指定域名，需要考虑兼容性）
        /// </summary>
        /// <param name="url">HTTP请求目标URL</param>
        /// <param name="headerKeyValues">需要自定义添加的包头参数等</param>
        /// <param name="jsonBody">JSON包体字符串</param>
        /// <returns>HTTP响应字符串结果</returns>
        public static string PostJson(string url, Dictionary<string, string> headerKeyValues, string jsonBody)
        {
            // Fills in utf-8 and the 10000 ms response and 60000 ms read/write defaults.
            return PostJson(url, headerKeyValues, DefaultContentEncoding, jsonBody,
                DefaultResponseTimeout, DefaultReadWriteTimeout);
        }

        /// <summary>
        /// 以POST方式请求指定的对象（以HTTPS方式请求指定域名，需要考虑兼容性）
        /// </summary>
        /// <param name="url">HTTP请求目标URL</param>
        /// <param name="headerKeyValues">需要自定义添加的包头参数等</param>
        /// <param name="contentEncoding">编码格式</param>
        /// <param name="jsonBody">JSON包体字符串</param>
        /// <param name="picPath">上传的文件路径</param>
        /// <param name="responseTimeout">响应超时时间（单位：毫秒）</param>
        /// <param name="readWriteTimeout">读写超时时间（单位：毫秒）</param>
        /// <returns>HTTP响应字符串结果</returns>
        public static string SendFile(string url, Dictionary<string, string> headerKeyValues, string contentEncoding,
          string jsonBody, string picPath, int responseTimeout, int readWriteTimeout)
        {
            //设置默认编码，转换为二进制数据
            byte[] bytes = null;
            // The encoding falls back to utf-8 only when there is JSON to encode. Otherwise the
            // given value, even null, goes into the multipart Content-Type.
            if (!string.IsNullOrEmpty(jsonBody))
            {
                if (string.IsNullOrEmpty(contentEncoding))
                    contentEncoding = DefaultContentEncoding;
                var enc = Encoding.GetEncoding(contentEncoding);
                bytes = enc.GetBytes(jsonBody);
            }

            // The multipart upload always uses POST here.
            var response = SendFile(url, MethodPost, headerKeyValues, contentEncoding, bytes, picPath,
                responseTimeout, readWriteTimeout);
            // The raw method gives null for any failure.
            if (response == null)
                return null;
            // The null check above guarantees a response here, so the finally can close it.
            try
            {
                // A 3xx reply is possible because redirects are off, and it gives null here, just
                // as a failed upload does.
                return GetResponseString(response);
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// 以POST方式请求指定的对象（以HTTPS方式请求指定域名，需要考虑兼容性）
        /// </summary>
        /// <param name="url">HTTP请求目标URL</param>
        /// <param name="headerKeyValues">需要自定义添加的包头参数等</param>
        /// <param name="jsonBody">JSON包体字符串</param>
        /// <param name="picPath">上传的文件路径</param>
        /// <returns>HTTP响应字符串结果</returns>
        public static string SendFile(string url, Dictionary<string, string> headerKeyValues,
            string jsonBody, string picPath)
        {
            // Uses the same utf-8 and timeout defaults as the short PostJson overload.
            return SendFile(url, headerKeyValues, DefaultContentEncoding, jsonBody, picPath,
                DefaultResponseTimeout, DefaultReadWriteTimeout);
        }



        /// <summary>
        /// 从KeyValue结构体拼接HTTP请求所需的包体表单
        /// </summary>
        /// <param name="keyValues">KeyValue密钥表</param>
        /// <param name="contentEncoding">请求包体的编码</param>
        /// <returns>HTTP请求包体</returns>
        static string BuildFormBody(Dictionary<string, string> keyValues, string contentEncoding)
        {
            //设置默认编码
            if (string.IsNullOrEmpty(contentEncoding))
                contentEncoding = DefaultContentEncoding;
            // The encoding decides how non-ASCII values are percent-encoded.
            Encoding enc = Encoding.GetEncoding(contentEncoding);

            //拼接Body包体
            var body = new StringBuilder();
            // A null dictionary gives an empty body.
            if (keyValues != null)
            {
                // Only values are URL-encoded; keys go in as they stand. Given {a: "x y", b: "1"},
                // this yields "a=x+y&b=1&".
                foreach (var kv in keyValues)
                    body.Append(kv.Key + "=" + HttpUtility.UrlEncode(kv.Value, enc) + "&");
                // Drops the trailing "&", so the example above ends as "a=x+y&b=1". An empty
                // dictionary has nothing to drop.
                if (body.Length > 0)
                    body.Remove(body.Length - 1, 1);
            }
            // An empty result leads PostForm to send no body at all.
            return body.ToString();
        }

        /// <summary>
        /// 以POST方式请求指定的对象（以HTTPS方式请求指定域名，需要考虑兼容性）
        /// HTTP包体使用以Form表单格式，示例：key1=value1&amp;key2=value2
        /// </summary>
        /// <param name="url">HTTP请求目标URL</param>
        /// <param name="headerKeyValues">需要自定义添加的包头参数等</param>
        /// <param name="contentEncoding">内容编码字符集，在非Null或空时设置ContentType，附加Charset</param>
        /// <param name="bodyKeyValues">包体密钥词典（Form表单参数）</param>
        /// <param name="responseTimeout">响应超时时间（单位：毫秒）</param>
        /// <param name="readWriteTimeout">读写超时时间（单位：毫秒）</param>
        /// <returns>HTTP响应字符串结果</returns>
        public static string PostForm(string url, Dictionary<string, string> headerKeyValues, string contentEncoding,
            Dictionary<string, string> bodyKeyValues, int responseTimeout, int readWriteTimeout)
        {
            //设置默认编码
            if (string.IsNullOrEmpty(contentEncoding))
                contentEncoding = DefaultContentEncoding;

            //拼接Payload包体（采用简单的Key=Value&Key2=Value2方式）
            var payload = BuildFormBody(bodyKeyValues, contentEncoding);

            //转换为二进制数据
            Encoding enc = Encoding.GetEncoding(contentEncoding);
            // The same encoding is used for the percent-encoding and for these bytes, so the
            // charset in Content-Type matches the payload.
            var bytes = enc.GetBytes(payload);

            // An empty payload gives a zero-length array, which Do treats like no body.
            var response = PostRaw(url, headerKeyValues, ContentTypeForm, contentEncoding, bytes,
                responseTimeout, readWriteTimeout);
            // PostRaw throws instead of returning null, so response is set before the try starts.
            try
            {
                // Returns null for a non-2xx status.
                return GetResponseString(response);
            }
            finally
            {
                // Closing in finally frees the connection even if reading the body fails.
                response.Close();
            }
        }

        /// <summary>
        /// 以POST方式请求指定的对象（以HTTPS方式请求指定域名，需要考虑兼容性）
        /// HTTP包体使用以Form表单格式，示例：key1=value1&amp;key2=value2
        /// </summary>
        /// <param name="url">HTTP请求目标URL</param>
        /// <param name="headerKeyValues">需要自定义添加的包头参数等</param>
        /// <param name="contentEncoding">内容编码字符集，在非Null或空时设置ContentType，附加Charset</param>
        /// <param name="bodyKeyValues">包体密钥词典（Form表单参数）</param>
        /// <returns>HTTP响应字符串结果</returns>
        public static string PostForm(string url, Dictionary<string, string> headerKeyValues, string contentEncoding,
            Dictionary<string, string> bodyKeyValues)
        {
            // Keeps the caller's encoding and adds only the default timeouts.
            return PostForm(url, headerKeyValues, contentEncoding, bodyKeyValues,
                DefaultResponseTimeout, DefaultReadWriteTimeout);
        }

        /// <summary>
        /// 以POST方式请求指定的对象（以HTTPS方式请求指定域名，需要考虑兼容性）
        /// HTTP包体使用以Form表单格式，示例：key1=value1&amp;key2=value2
        /// </summary>
        /// <param name="url">HTTP请求目标URL</param>
        /// <param name="headerKeyValues">需要自定义添加的包头参数等</param>
        /// <param name="bodyKeyValues">包体密钥词典（Form表单参数）</param>
        /// <returns>HTTP响应字符串结果</returns>
        public static string PostForm(string url, Dictionary<string, string> headerKeyValues,
            Dictionary<string, string> bodyKeyValues)
        {
            // Uses utf-8 and the default timeouts.
            return PostForm(url, headerKeyValues, DefaultContentEncoding, bodyKeyValues,
                DefaultResponseTimeout, DefaultReadWriteTimeout);
        }

        /// <summary>
        /// 按照GET方式请求指定URL
        /// </summary>
        /// <param name="url">HTTP请求目标URL</param>
        /// <param name="headerKeyValues">需要自定义添加的包头参数等</param>
        /// <param name="responseTimeout">响应超时时间（单位：毫秒）</param>
        /// <param name="readWriteTimeout">读写超时时间（单位：毫秒）</param>
        /// <returns>HTTP响应结果，需要最终释放资源：response.Close()</returns>
        public static HttpWebResponse GetRaw(string url, Dictionary<string, string> headerKeyValues,
            int responseTimeout, int readWriteTimeout)
        {
            // Passing null for content type, encoding and body means FillHeaders sets neither
            // ContentType nor ContentLength, so a plain GET goes out with only the custom headers.
            return Do(url, MethodGet, headerKeyValues, null, null, null,
                responseTimeout, readWriteTimeout);
        }

        /// <summary>
        /// 按照GET方式请求指定URL
        /// </summary>
        /// <param name="url">HTTP请求目标URL</param>
        /// <param name="headerKeyValues">需要自定义添加的包头参数等</param>
        /// <param name="responseTimeout">响应超时时间（单位：毫秒）</param>
        /// <param name="readWriteTimeout">读写超时时间（单位：毫秒）</param>
        /// <returns>HTTP响应字符串结果</returns>
        public static string Get(string url, Dictionary<string, string> headerKeyValues,
            int responseTimeout, int readWriteTimeout)
        {
            // GetRaw throws on a failed request, so response is set before the try starts.
            var response = GetRaw(url, headerKeyValues, responseTimeout, readWriteTimeout);
            try
            {
                // Returns null for a non-2xx status; otherwise the body is read as text.
                return GetResponseString(response);
            }
            finally
            {
                // Closing in finally frees the connection whether reading succeeds or fails.
                response.Close();
            }
        }

        /// <summary>
        /// 按照GET方式请求指定URL
        /// </summary>
        /// <param name="url">HTTP请求目标URL</param>
        /// <param name="headerKeyValues">需要自定义添加的包头参数等</param>
        /// <returns>HTTP响应字符串结果</returns>
        public static string Get(string url, Dictionary<string, string> headerKeyValues)
        {
            // The response and read/write timeouts fall back to 10000 and 60000 ms.
            return Get(url, headerKeyValues, DefaultResponseTimeout, DefaultReadWriteTimeout);
        }

        /// <summary>
        /// 按照GET方式请求指定URL
        /// </summary>
        /// <param name="url">HTTP请求目标URL</param>
        /// <returns>HTTP响应字符串结果</returns>
        public static string Get(string url)
        {
            // No custom headers are added.
            return Get(url, null);
        }
        #endregion

        #region 一组处理HTTP请求包头内容的底层方法
        /// <summary>
        /// 对HttpRequest的常见参数赋值
        /// </summary>
        /// <param name="request">HTTP请求体</param>
        /// <param name="keyValues">需要额外添加的HTTP请求字符串表</param>
        /// <param name="contentType">POST的内容体格式字符串</param>
        /// <param name="contentEncoding">POST的内容体编码</param>
        /// <param name="contentLength">POST的内容体流长度</param>
        static void FillHeaders(HttpWebRequest request,
            Dictionary<string, string> keyValues,
            string contentType, string contentEncoding, int contentLength)
        {
            //在确定内容类型时附带上编码转换指令
            if (!string.IsNullOrEmpty(contentType))
            {
                // Given "application/json" and "utf-8", the header becomes "application/json;
                // charset=utf-8". An empty encoding leaves the type bare.
                if (string.IsNullOrEmpty(contentEncoding))
                    request.ContentType = contentType;
                else
                    request.ContentType = contentType + "; charset=" + contentEncoding;
            }

            //多线程访问时，必须提供正确的请求包长度值
            if (contentLength > 0)
                request.ContentLength = contentLength;

            // Custom headers are added after ContentType and ContentLength. Headers.Add throws
            // ArgumentException for restricted names such as Content-Type or Host, which only the
            // matching properties can set.
            if (keyValues != null)
                foreach (var kv in keyValues)
                    request.Headers.Add(kv.Key, kv.Value);
        }

        /// <summary>
        /// 判定HTTP响应是否成功
        /// </summary>
        /// <param name="response">HTTP响应体</param>
        /// <returns>是否成功</returns>
        static bool IsSuccessful(HttpWebResponse response)
        {
            //简单检查响应头是否为2**格式
            var statusCode = (int)response.StatusCode;
            // Any 2xx code counts as success: 200 and 204 pass, 199 and 301 do not.
            return 200 <= statusCode && statusCode < 300;
        }

        /// <summary>
        /// 快速获取指定HTTP响应的默认字符内容
        /// </summary>
        /// <param name="response">HTTP响应体</param>
        /// <returns>响应的字符串包体</returns>
        static string GetResponseString(HttpWebResponse response)
        {
            // A response outside 2xx is not read at all and gives null, so callers cannot tell it
            // from a missing result.
            if (IsSuccessful(response))
            {
                using (Stream src = response.GetResponseStream())
                {
                    // A StreamReader with no encoding reads UTF-8 unless a byte order mark names
                    // another encoding. The charset in the response header is not consulted.
                    using (StreamReader reader = new StreamReader(src))
                    {
                        // Reads the whole body into one string, so a large response is held fully
                        // in memory.
                        return reader.ReadToEnd();
                    }
                }
            }
            // The caller still closes the response, which also frees the stream left unread here.
            return null;
        }
        #endregion

        #region 以POST方式发起请求，直接返回原始请求体
        /// <summary>
        /// 以包袱方式请求指定的请求体
        /// 需要最终释放资源：response.Close();
        /// </summary>
        /// <param name="url">HTTP请求目标URL</param>
        /// <param name="headerKeyValues">需要自定义添加的包头参数等</param>
        /// <param name="contentType">内容类型，在非Null或空时设置ContentType，附加Charset</param>
        /// <param name="contentEncoding">内容编码字符集，在非Null或空时设置ContentType，附加Charset</param>
        /// <param name="body">请求字节包体</param>
        /// <param name="responseTimeout">响应超时时间</param>
        /// <param name="readWriteTimeout">读写超时时间</param>
        /// <returns>返回响应体，包含原始响应体通道</returns>
        public static HttpWebResponse PostRaw(string url,
            Dictionary<string, string> headerKeyValues,
            string contentType, string contentEncoding,
            byte[] body,
            int responseTimeout, int readWriteTimeout)
        {
            // Adds only the POST method to Do. The caller owns the returned response and must
            // close it.
            return Do(url, MethodPost, headerKeyValues, contentType, contentEncoding,
                body, responseTimeout, readWriteTimeout);
        }
        #endregion
    }
}
