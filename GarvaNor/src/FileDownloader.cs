using System;
using System.IO;
using System.Net;

namespace GarvaNor
{
    public class FileDownloader
    {
        /// <summary>
        /// 从指定的网络地址下载文件到指定的文件夹
        /// </summary>
        /// <param name="url">要下载的文件的网络地址</param>
        /// <param name="desFile">下载后保存为的本地文件路径</param>
        public static void DownloadFile(string url, string desFile)
        {
            //设置参数
            long beginPos = 0; //本地文件已下载的长度
            // Resumes a partial download: an existing local file is treated as the first part of
            // the resource and only the remaining bytes are requested.
            FileStream desFileStream = null;
            Stream netStream = null;

            // If File_des is a directory ,combined with the Source's name
            var name = url.Substring(url.LastIndexOf("/") + 1);
            if (Directory.Exists(desFile))
                desFile = Path.Combine(desFile, name);

            try
            {
                //设置参数值
                if (File.Exists(desFile)) //判断本地文件是否存在,已存在则获取其长度。
                {
                    // OpenWrite keeps the existing bytes, so the current file length is the resume
                    // offset.
                    desFileStream = File.OpenWrite(desFile);
                    beginPos = desFileStream.Length; //如果本地文件已存在,令开始位置等于文件长度。
                    var httpLength = GetHttpLength(url); //获取服务器端资源的总长度。
                    // GetHttpLength gives 0 when the length is unknown, so only a known length
                    // counts as complete.
                    if (beginPos == httpLength && httpLength > 0)
                        return;

                    // OpenWrite leaves the position at 0, so seeking beginPos from Current lands
                    // at the end of the file, e.g. a 4096-byte file resumes writing at 4096.
                    desFileStream.Seek(beginPos, SeekOrigin.Current);
                }
                else
                {
                    desFileStream = new FileStream(desFile, FileMode.Create); //否则创建一个本地文件。
                    beginPos = 0; //开始位置为0.
                }

                //创建一个HttpWebRequest对象并设置对象参数
                var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                // Asks the server only for bytes from beginPos to the end, e.g. "Range:
                // bytes=4096-".
                if (beginPos > 0) //如果起始点大于0，则设置下载的起始点。
                    httpRequest.AddRange(beginPos);
                var response = (HttpWebResponse)httpRequest.GetResponse();
                // A server that ignores the range sends the whole resource, which then replaces
                // the partial file instead of being appended to it.
                if (beginPos > 0 && response.StatusCode != HttpStatusCode.PartialContent)
                    desFileStream.SetLength(0);
                netStream = response.GetResponseStream(); //获取Internet的数据流

                //开始从数据流读取 并 写进本地文件
                var nReadSize = 0;
                var buffer = new Byte[512];
                // Read returns 0 only at end of stream; a short read is not the end, so the loop
                // continues until 0.
                nReadSize = netStream.Read(buffer, 0, buffer.Length);
                while (nReadSize > 0)
                {
                    desFileStream.Write(buffer, 0, nReadSize);
                    nReadSize = netStream.Read(buffer, 0, buffer.Length);
                }
            }
            finally
            {
                //关闭资源
                if (netStream != null)
                {
                    netStream.Close();
                    netStream.Dispose();
                }

                if (desFileStream != null)
                {
                    desFileStream.Flush();
                    desFileStream.Close();
                    desFileStream.Dispose();
                }
            }
        }

        /// <summary>
        /// 获取文件的长度。
        /// </summary>
        /// <param name="url">文件的URL</param>
        /// <returns>文件的长度</returns>
        private static long GetHttpLength(string url)
        {
            long length = 0;
            try
            {
                // HEAD fetches only the headers, with a 5 second limit so a slow server does not
                // hold up the download for long.
                var httpRequest = (HttpWebRequest)WebRequest.CreateDefault(new Uri(url));
                httpRequest.Method = WebRequestMethods.Http.Head;
                httpRequest.Timeout = 5000;
                var response = (HttpWebResponse)httpRequest.GetResponse();
                // ContentLength is -1 when the server sends no length, which never equals a local
                // file length.
                if (response.StatusCode == HttpStatusCode.OK)
                    length = response.ContentLength;
                response.Close();
                return length;
            }
            catch
            {
                // Any failure, including a timeout or an error status, is reported as length 0.
                return 0;
            }
        }
    }
}
