/*
 * A ComVisible object exposed to page script carries out the page's ajax calls over HTTP from the
 * host process. The page calls ajax, which only queues the options object and its Authorization
 * value under a lock. A BackgroundWorker started in the constructor loops forever, dequeues one
 * request at a time and sends it as a GET, a URL-encoded POST or a multipart upload. It then
 * passes the status code and response text to the page's ajax_callback on the browser's UI thread,
 * so requests are answered strictly in queue order. The Authorization value reaches HttpGet
 * through the ajax_Authorization field, which HttpGet clears after use.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ComponentModel;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Text;
using log4net;

namespace meo.Forms
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ExternalHelper
    {
        static ILog log = LogManager.GetLogger(typeof(ExternalHelper));

        /// <summary>
        /// Receives ajax_callback in its Document and provides the UI thread that callback must run
        /// on.
        /// </summary>
        WebBrowser m_Browser;
    
        BackgroundWorker m_BackgroundWorker;

        /// <summary>
        /// Starts the worker at once, so the queue is polled from construction on.
        /// </summary>
        public ExternalHelper(WebBrowser browser)
        {
            m_Browser = browser;
            m_BackgroundWorker = new BackgroundWorker();
            m_BackgroundWorker.DoWork += (m_BackgroundWorker_DoWork);
            m_BackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Sends the pending Authorization value as a header at most once and then clears it, so a
        /// later request without one does not reuse it; only GET requests add it.
        /// </summary>
        string HttpGet(string url, out HttpStatusCode status)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (ajax_Authorization != null)
            {
                var autorize_str = ajax_Authorization;
                ajax_Authorization = null;
                var headers = new WebHeaderCollection();
                headers.Add(string.Format("Authorization: {0}", autorize_str));
                request.Headers = headers;
            }
            return ReadResponce(request, out status);
        }

        /// <summary>
        /// A 200 OK returns the whole body. Any other status returns at most the first 100 lines,
        /// each ending in a newline; e.g. a 300-line error page yields its first 100 lines.
        /// </summary>
        static string ReadResponceText(HttpStatusCode status, StreamReader readStream)
        { 
            if (HttpStatusCode.OK == status)
                return readStream.ReadToEnd();
            // !OK === err status, try to read al least first 100 lines of response
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < 100; ++i)
            {
                string line = readStream.ReadLine();
                if (null == line)
                    break;
                sb.AppendLine(line);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A WebException that carries an HttpWebResponse is handled like a normal response, so the
        /// caller gets the error status and its text. Only failures without an HTTP response are
        /// rethrown. The response, stream and reader are disposed before returning.
        /// </summary>
        static string ReadResponce(HttpWebRequest request, out HttpStatusCode status)
        {
            HttpWebResponse error_response;
            try
            {
                error_response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                error_response = ex.Response as HttpWebResponse;
                if (null == error_response)
                    throw;
            }
            using( var response = error_response)
            using( var receiveStream = response.GetResponseStream() )
            using( var readStream = new StreamReader( receiveStream, Encoding.UTF8) )
            {
                status = response.StatusCode;
                return ReadResponceText(status, readStream);
            }
        }

        /// <summary>
        /// Sends data as an ASCII form-encoded body and reads the reply through ReadResponce, so
        /// error statuses come back as text rather than exceptions.
        /// </summary>
        string HttpPost(string url, string data, out HttpStatusCode status)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);

            request.Method = "POST";
            request.ContentLength = data.Length;
            request.ContentType = "application/x-www-form-urlencoded";

            using (var stream = request.GetRequestStream())
            {
                var encoding = new ASCIIEncoding();
                byte[] bytes = encoding.GetBytes(data);
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
                stream.Close();
            }

            return ReadResponce(request, out status);
        }

        // the page's requests in the order of the ajax calls, each with its Authorization header
        readonly Queue<object[]> ajax_requests = new Queue<object[]>();
        /// <summary>
        /// Set by the worker before each request and consumed by HttpGet.
        /// </summary>
        string ajax_Authorization;
        
        /// <summary>
        /// Called from page script with an options object and an optional headers object. A headers
        /// object without a readable Authorization field is ignored, and the request is queued
        /// without one. This call only enqueues; the answer arrives later through ajax_callback.
        /// </summary>
        public void ajax(object options, object headers)
        {
            string authorization = null;
            if (headers != null)
                try
                {
                    authorization = (string)BrowserHelper.GetJSField(headers, "Authorization");
                }
                catch { }
            lock (ajax_requests)
                ajax_requests.Enqueue(new object[] { options, authorization });
        }

        /// <summary>
        /// Runs on the worker thread for the life of the object, sleeping 10 ms between polls of an
        /// empty queue. Status starts at 500 with empty text, so a request that matches no branch
        /// still gets a callback. That covers POST data that is neither a string nor a non-empty
        /// form-data name: it gets 500 and empty text, and a failing request gets the exception
        /// message.
        /// </summary>
        void m_BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                object[] request = null;
                lock (ajax_requests)
                    if (ajax_requests.Count > 0)
                        request = ajax_requests.Dequeue();
                if (null == request)
                {
                    Thread.Sleep(10);
                    continue;
                }

                var opt = request[0];
                ajax_Authorization = (string)request[1];
                HttpStatusCode status = HttpStatusCode.InternalServerError;
                string result_text = string.Empty;
                try
                {
                    var url = (string)BrowserHelper.GetJSField(opt, "url");
                    // A URL not starting with "http" is treated as a path and gets the fixed host
                    // put in front of it.
                    if (false == url.StartsWith("http"))
                        url = "http://ajax-host.example" + url;

                    var type = (string)BrowserHelper.GetJSField(opt, "type");

                    // Any type other than "GET", including a missing one, takes the POST path.
                    if ("GET" == type)
                        result_text = HttpGet(url, out status);
                    else
                    {
                        var oData = BrowserHelper.GetJSField(opt, "data");
                        var data_string = oData as string;
                        // String data becomes a form body; other data is a multipart upload chosen
                        // by the form-data name read from the options.
                        if (null != data_string)
                            result_text = HttpPost(url, data_string, out status);
                        else
                        {
                            var FormData = BrowserHelper.GetJSField(opt, "FormaData") as string;
                            if(!string.IsNullOrEmpty( FormData ))
                                result_text = AjaxFormDataDispatch(url, type, oData, FormData, opt, out status);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // a request without url or without the server's response: the page gets the error and
                    // the worker goes on with the next request
                    log.Error("ajax request failed", ex);
                    result_text = ex.Message;
                }

                // Invoke waits until the callback has run on the UI thread, so the next request
                // starts only after the page has this answer.
                m_Browser.Invoke((MethodInvoker)(() =>
                {
                    m_Browser.Document.InvokeScript("ajax_callback", new object[] { (int)status, result_text });
                }));
            }
        }

        /// <summary>
        /// Writes xml_list as the single part list.xml (text/xml, maximum compression) of an OPC
        /// package into mstream; disposing the package completes the archive.
        /// </summary>
        static void PrepareMec_toMemoryStream(string xml_list, Stream mstream)
        {
            using (System.IO.Packaging.Package package = System.IO.Packaging.Package.Open(mstream, FileMode.Create))
            {
                var partUriDocument = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri("list.xml", UriKind.Relative));
                var part = package.CreatePart(partUriDocument, "text/xml", System.IO.Packaging.CompressionOption.Maximum);
                using (var partStream = part.GetStream())
                using (TextWriter outfile = new StreamWriter(partStream, Encoding.UTF8))
                    outfile.Write(xml_list);
                package.Flush();
            }
        }

        /// <summary>
        /// Builds the package in memory and returns all its bytes; ToArray copies the whole stream
        /// regardless of its position.
        /// </summary>
        byte[] PrepareMec(string xml_list)
        {
            using (var mstream = new MemoryStream())
            {
                PrepareMec_toMemoryStream(xml_list, mstream);
                mstream.Flush();
                return mstream.ToArray();
            }
        }

        
        /// <summary>
        /// parameters is a flat list of name/value pairs; e.g. ("a","1","b","2") writes two
        /// form-data parts, each after a delimiter, then one more delimiter that opens the file
        /// part. An odd count reads past the end of the array and throws.
        /// </summary>
        public static void WriteHttpPostParameters(System.IO.Stream request_stream, byte[] boundarybytes, params string[] parameters)
        {
            for (int i = 0; i < parameters.Length; )
            {
                string param_name = parameters[i++];
                string param_default_value = parameters[i++];
                request_stream.Write(boundarybytes, 0, boundarybytes.Length);
                string formitem = string.Format("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}", param_name, param_default_value);
                byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                request_stream.Write(formitembytes, 0, formitembytes.Length);
            }
            request_stream.Write(boundarybytes, 0, boundarybytes.Length);
        }
        /// <summary>
        /// The caller's delegate writes the file content straight into the request stream, between
        /// the part headers and the closing delimiter.
        /// </summary>
        public static void WriteHttpPostParameterFile(System.IO.Stream request_stream, byte[] boundarybytes, string file_param_name, string file_contentType, string file_path, Action<System.IO.Stream> write_content_to_stream )
        {
            string header = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n",
                file_param_name, file_path, file_contentType);
            byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
            request_stream.Write(headerbytes, 0, headerbytes.Length);

            write_content_to_stream.Invoke(request_stream);

            // the file is the last part: the body ends with the closing delimiter "\r\n--boundary--\r\n"
            byte[] closing_bytes = Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(boundarybytes).TrimEnd() + "--\r\n");
            request_stream.Write(closing_bytes, 0, closing_bytes.Length);
        }
        public static string HttpPostUploadFile(string url, out HttpStatusCode status, string file_path, string file_param_name, string file_contentType, Action<System.IO.Stream> write_content_to_stream, params string[] parameters)
        {
            // The boundary ends in the current tick count in hex, so it differs between uploads.
            // nlbytes is the delimiter with its leading CRLF, so each part starts on a new line.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            byte[] nlbytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
                                                                    
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.Method = "POST";
            request.KeepAlive = true;
            // Sends the current Windows user's default credentials.
            request.Credentials = System.Net.CredentialCache.DefaultCredentials;
            // The request stream is closed before the response is read, which completes the body.
            using (var request_stream = request.GetRequestStream())
            {
                WriteHttpPostParameters(request_stream, nlbytes, parameters);
                WriteHttpPostParameterFile(request_stream, nlbytes, file_param_name, file_contentType, file_path, write_content_to_stream );
            }
            return ReadResponce(request, out status);
        }

        /// <summary>
        /// Reads the recipients, the comment and the list XML from the page's data object and packs
        /// the XML into an in-memory package. It uploads the package as the СписокКонтингента field
        /// with file name СписокКонтингента.mec, alongside the two text fields.
        /// </summary>
        private string AjaxFormData_PriceRequest(string url, string type, object odata, object options, out HttpStatusCode status)
        {
            var Адресаты = (string)BrowserHelper.GetJSField(odata, "Адресаты");
            var Комментарий = (string)BrowserHelper.GetJSField(odata, "Комментарий");
            var СписокКонтингента = (string)BrowserHelper.GetJSField(BrowserHelper.GetJSField(odata, "СписокКонтингента"), "list.xml");
            
            byte[] bСписокКонтингента = PrepareMec(СписокКонтингента);

            return ExternalHelper.HttpPostUploadFile(url, out status, "СписокКонтингента.mec", "СписокКонтингента", "application/zip", 
                (req_stream) =>  { req_stream.Write(bСписокКонтингента, 0, bСписокКонтингента.Length);}, new[] { "Адресаты", Адресаты, "Комментарий", Комментарий }
                );
        }

        /// <summary>
        /// Only "price_request" is handled; any other value returns 503 with an error text, which
        /// the page receives as the response.
        /// </summary>
        private string AjaxFormDataDispatch(string url, string type, object odata, string FormData, object options, out HttpStatusCode status)
        {
            if (FormData != null && FormData == "price_request")
                return AjaxFormData_PriceRequest(url, type, odata, options, out status);

            status = HttpStatusCode.ServiceUnavailable;
            return "unknown value of FormData parameter!";
        }

    }
}
