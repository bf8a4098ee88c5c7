/*
 * Serves one browser connection. The server's read thread stores socket text through setBufData,
 * and the worker thread started by setHandID passes each stored record to webRequest. webRequest
 * parses GET or POST headers into a HeaderReq and hands the query or form body to the environment
 * object's getRequest or postRequest by reflection. readUri then turns the URI under pathURI into
 * bytes, either by running php-cgi with CGI variables or by reading the file, and webResponse
 * sends headers and body and arms the session timeout. A POST body split over several reads is
 * collected first, and killer ends the worker loop.
 */
using System;
using System.Threading;
using solvaZa.objectTTS.Util;
using System.Drawing;

using System.Drawing.Imaging;
using solvaZa.socketIP;
using solvaZa.userTTS;
using solvaZa.machine;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace solvaZa.manHTTP{
 public class HandleBrowser<EV>{
  /// <summary>
  /// Default passed to startTimeout after a response or an error reply; webResponse may replace it
  /// with a value derived from Keep-Alive.
  /// </summary>
  private const  int timeout = 120;

  private  Utility utilSock = null;
  private volatile bool endthr = false;

  /// <summary>
  /// Queue between the server's read thread, which writes through setBufData, and this handler's
  /// worker thread, which reads from it.
  /// </summary>
  private System.Collections.ObjectModel.Collection<object> bufDATAWeb = null;
  private HandBuf<object> handBufDATAWeb = null;

  private SessionServer<HTTPServer> sesWeb = null;

  private WorkerProc manProc = null;
  private Thread thrProc = null;
  /// <summary>
  /// True when the URI names an existing file containing ".php"; it selects 500 over 404 on failure
  /// and the script's headers over a Content-Type line in webResponse.
  /// </summary>
  private bool phpHead = false;
  private string headPHP = "";
  private List<string> headReq = null;
  private HeaderReq headerReq = null;

  public List<string> resPHP = null;

  //POST
   private bool isPostComplete = true;

 /// <summary>
 /// Browser properties
 /// </summary>
  private long handID = 0;
  private string pathURI = "";
  private string pathPHP = "";

private object manRequest = null;
private Type clMan = null;
  private Ttsman objMan = null;

  private string status = "";
  private string location = "";
  /// <summary>
  /// Byte count of PHP output, each line's length plus 2 for the CRLF added to it; replay sizes its
  /// body array from it.
  /// </summary>
  private int nByteResponse = 0;

  private string uriRedir = "";

  /// <summary>
  /// Builder
  /// </summary>
  /// <param name="eObjMan">Machine object</param>
    public  HandleBrowser(Ttsman eObjMan)
 {
  objMan = eObjMan;
  utilSock = new Utility();
  ManHTTP.initSpecial();
  bufDATAWeb = new System.Collections.ObjectModel.Collection<object>();
  handBufDATAWeb = new HandBuf<object>(bufDATAWeb);
 }

    /// <summary>
    /// Web Request
    /// </summary>
    /// <param name="request">string containing the HTTP Request</param>
   public  void webRequest(string request)
  {
   // isPostComplete is false while a urlencoded POST body is shorter than its Content-Length; the
   // whole record is then body text to append, not a new request.
   if(isPostComplete){
    int pos = 0;
    if((pos = request.IndexOf("GET /")) != -1){
     // The frame starts after "GET /", so the URI has no leading slash: "GET /a.php?x=1 HTTP/1.1"
     // yields eURI "a.php" and eParameter "x=1".
     string frame = request.Substring((pos + 5));
     bool ret = extrHeader("GET", frame);
     string evalResult = "";
     try{

      headerReq.eParameter = htmlconv(headerReq.eParameter);
      
      clMan = manRequest.GetType();
      object[] argQueryReq = new object[] { headerReq.eParameter, objMan };
      // A non-empty result from getRequest replaces the query string that readUri passes to PHP.
      evalResult = (string)clMan.GetMethod("getRequest").Invoke(manRequest, argQueryReq);
     }catch(Exception){
     }
     byte[] contResponse = readUri(evalResult, "GET");
     if(contResponse != null){
      webResponse(contResponse);
     }else{
      // no page: a PHP script that failed, else a file not found
      sesWeb.txSocket(headerReq.eVersion + (phpHead ? " 500 Internal Server Error" : " 404 Not Found") + "\r\nContent-Length: 0\r\n\r\n");
      closeConn(timeout);
     }
    }else if((pos = request.IndexOf("POST /")) != -1){
     string frame = request.Substring(pos + 6);
     bool ret = extrHeader("POST", frame);
     // False means the body is still short; the rest arrives as later records.
     if(ret) {
      postRequest();
     }
    }
   }else{
    //POST
    headerReq.ebodyPOST = headerReq.ebodyPOST + request.Trim();
    // Example: Content-Length 10 and a first read of 6 characters leave the POST pending; 4 more
    // characters make 10 and the request runs.
    if(headerReq.ebodyPOST.Length == Convert.ToInt32(headerReq.eContentLength)){
     isPostComplete = true;
     postRequest();
    }
   }
  }

  /// <summary>
  /// POST Request
  /// </summary>
   private void postRequest()
  {
   string evalResult = "";
   try{

    // Plus signs become spaces before percent decoding, as in form encoding; Content-Length is
    // then set to the decoded length, which is what php-cgi receives.
    headerReq.ebodyPOST = htmlconv(headerReq.ebodyPOST.Replace("+"," "));
    headerReq.eContentLength = headerReq.ebodyPOST.Length.ToString();
    
    clMan = manRequest.GetType();
    object[] argQueryReq = new object[] { headerReq.ebodyPOST, objMan };
    evalResult = (string)clMan.GetMethod("postRequest").Invoke(manRequest, argQueryReq);
   }catch(Exception){
   }
   byte[] contResponse = readUri(evalResult, "POST");
   if(contResponse != null){
    webResponse(contResponse);
   }else{
    sesWeb.txSocket(headerReq.eVersion + (phpHead ? " 500 Internal Server Error" : " 404 Not Found") + "\r\nContent-Length: 0\r\n\r\n");
    closeConn(timeout);
   }
  }

    /// <summary>
    /// Convert html format to Text
    /// </summary>
    /// <param name="frameBody">frameBoy with html Format</param>
    /// <returns>Text Message</returns>
  private string htmlconv(string frameBody){
   // Each "%" and the two characters after it are looked up in ManHTTP.htmlCon against characters
   // 1 to 3 of an entry, and replaced by that entry's first character; an unmatched group is
   // copied unchanged. A "%" within the last two characters makes Substring throw, which the
   // callers catch.
   string msgOut = "";
   for(int i = 0; i < frameBody.Length; i++){
    string car = frameBody.Substring(i,1);
    if(car.Equals("%")){
     car = frameBody.Substring(i,3);
     for(int k=0; k < ManHTTP.htmlCon.Length; k++){
      if(car.Equals(ManHTTP.htmlCon[k].Substring(1,3))){
       car = ManHTTP.htmlCon[k].Substring(0,1);
       break;
      }
     }
     i = i + 2;
    }
    msgOut = msgOut + car;
   }
   return(msgOut);
  }

    /// <summary>
    /// Convert Text to Html format
    /// </summary>
    /// <param name="frameBody">frame Text</param>
    /// <returns>Html format</returns>
  private string htmlChr(string frameBody){
   // Reverse of htmlconv: a character equal to the first character of an htmlCon entry is replaced
   // by the rest of that entry.
   string msgOut = "";
   for(int i = 0; i < frameBody.Length; i++){
    string car = frameBody.Substring(i,1);
    for(int k=0; k < ManHTTP.htmlCon.Length; k++){
     if(car.Equals(ManHTTP.htmlCon[k].Substring(0,1))){
      car = ManHTTP.htmlCon[k].Substring(1);
      break;
     }
    }
    msgOut = msgOut + car;
   }
   return(msgOut);
  }

    /// <summary>
    /// Extract Header HTTP
    /// </summary>
    /// <param name="method">Request Method GET, POST</param>
    /// <param name="frame">Web Frame</param>
    /// <returns>OK or not</returns>
   private bool extrHeader(string method, string frame)
  {
   // Splits the frame at CRLF; text after the last CRLF stays in frame and is the body. The
   // request line gives URI, query and version. Other "Name: value" lines set the HeaderReq field
   // "e" plus the name without hyphens, e.g. "Content-Length: 12" sets eContentLength to "12";
   // names with no such field are ignored. Returns false only for a urlencoded POST whose body is
   // still short.
   bool ret = true;
   headReq = new List<string>();
   phpHead = false;
   int fLen = frame.Length;
   int pos = 0;
   while(fLen > 0){
    if((pos = frame.IndexOf("\r\n")) != -1){
     string strHead = frame.Substring(0,pos);
     headReq.Add(strHead);
     frame = frame.Substring(pos+2);
     fLen = frame.Length;
    }else{
     fLen = 0;
    }
   }
   headerReq = new HeaderReq();
   headerReq.eMethod= method;
   Type tPro = headerReq.GetType();
   string head = headReq[0];
   if((pos = head.IndexOf("HTTP")) != -1){
    // pos - 1 drops the space before "HTTP".
    headerReq.eURI = head.Substring(0,(pos - 1));
    int sep = 0;
    if((sep = headerReq.eURI.IndexOf("?")) != -1){
     string frameURI = headerReq.eURI;
     headerReq.eURI = frameURI.Substring(0, sep);
     headerReq.eParameter = frameURI.Substring(sep + 1);
    }
    headerReq.eVersion = head.Substring(pos);
   }
   for(int k=1; k < headReq.Count; k++){
    head = headReq[k];
    if((pos = head.IndexOf(":")) != -1){
     string name = head.Substring(0,pos);
     name = name.Replace("-", "");
     // The value starts two characters after the colon, so one space after it is expected.
     string valor = head.Substring(pos + 2);
     try{
      System.Reflection.FieldInfo info = tPro.GetField("e" + name);
      info.SetValue(headerReq, valor);
     }catch(Exception){
     }
    }
   }

   // Only urlencoded bodies are taken from the frame and checked against Content-Length.
   if(headerReq.eMethod.Equals("POST")) {
    //body of message
    if(headerReq.eContentType.IndexOf("application/x-www-form-urlencoded") != -1) {
     headerReq.ebodyPOST = frame.Trim();
     if(headerReq.ebodyPOST.Length !=  Convert.ToInt32(headerReq.eContentLength)){
      ret = false;
      isPostComplete = false;
     }
    }
   }
   return ret;
  }

  //GET the status, Content-Type, Content-Lenght, body message
   private byte[] readUri(string result, string method)
  {
   // The handler's result, when non-empty, replaces the query for GET or the body for POST before
   // PHP runs. ETag and Accept-Ranges are cleared per request. Returns null when the file is
   // missing or outside the web root, when PHP exits non-zero, or when reading fails.
   resPHP = new List<string>();
   byte[] contResponse = null;
   headPHP = "";
   headerReq.eETag = "";
   headerReq.eAcceptRanges = "";
   if(headerReq.eURI.Length > 0){
    string filePath = resolveUri(headerReq.eURI);
    if(filePath != null && File.Exists(filePath)){
     // Case-insensitive test for ".php" anywhere in the URI.
     if(!headerReq.eURI.ToUpper().LastIndexOf(".PHP").Equals(-1)){
      phpHead = true;

      try{
       if(method.Equals("GET")) {
        if( result.Length > 0){
         headerReq.eParameter = result;
        }
       }else if (method.Equals("POST")){
        if( result.Length > 0) {
         headerReq.ebodyPOST = result;
         headerReq.eContentLength = result.Length.ToString();
        }
       }
       Process proc = launchPro();
       proc.Start();
       // Output lines then arrive in ReadPHPHandler while the process runs.
       proc.BeginOutputReadLine();
       // The body goes to standard input, which is then closed so the script sees the end of its
       // input.
       if (headerReq.ebodyPOST.Length > 0) {
        try{
         StreamWriter comando = proc.StandardInput; 
         comando.WriteLine(headerReq.ebodyPOST);
         comando.Flush();
         comando.Close();
        }catch(Exception){}
       }
       // The parameterless WaitForExit also waits for the asynchronous output handlers to finish,
       // so resPHP is complete after it.
       proc.WaitForExit();
       int exitCode = proc.ExitCode;
       if(exitCode == 0) {
        contResponse = replay(resPHP, nByteResponse);
        if(status.Length > 0){
         if(location.Length > 0){
          string[] parseLocation = location.Split(new char[]{':'});

         }
        }
       }
      }catch(Exception){
      }
     }else{
    	try{
      // Any URI containing "JPG" is loaded as an image and re-encoded as JPEG; eAccept is reused
      // as the response Content-Type.
      if(!(headerReq.eURI.ToUpper().IndexOf("JPG").Equals(-1))){
       headerReq.eAcceptRanges = "bytes";
       headerReq.eAccept = "image/jpeg";
       Image img = Image.FromFile(filePath);
       MemoryStream ms = new MemoryStream();
       img.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
       contResponse = ms.ToArray();
      }else{
       // the media type of the file, as image/jpeg above
       headerReq.eAccept = System.Web.MimeMapping.GetMimeMapping(filePath);
       contResponse = File.ReadAllBytes(filePath);
      }
    	}catch(Exception){
    	}
    }
   }
   }

   return(contResponse);
  }

  /// <summary>
  /// Returns the full path of pathURI plus the URI only when it lies under the web root
  /// (case-insensitive), else null. Example: pathURI "/srv/www/" and "../etc/x" give "/srv/etc/x",
  /// which is outside the root, so null. An empty pathURI uses the current directory.
  /// </summary>
  private string resolveUri(string uri)
  {
   try{
    string baseDir = Path.GetFullPath(pathURI.Length > 0 ? pathURI : ".");
    if(!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())){
     baseDir = baseDir + Path.DirectorySeparatorChar;
    }
    string full = Path.GetFullPath(pathURI + uri);
    if(full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)){
     return full;
    }
   }catch(Exception){
   }
   return null;
  }

  /// <summary>
  /// Builds, without starting it, a php-cgi process from pathPHP. Its environment is cleared and
  /// refilled with CGI variables from headerReq, and standard input and output are redirected.
  /// Output lines are routed to ReadPHPHandler, and the byte counter is reset.
  /// </summary>
  private Process launchPro()
  {
   string proAppPHP = pathPHP+"php-cgi";
   Process process = new Process();
   System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
   System.Collections.Generic.IDictionary<string,string> eVar = startInfo.Environment;
   eVar.Clear();
   eVar.Add("HTTP_ACCEPT",headerReq.eAccept);
   eVar.Add("HTTP_ACCEPT_LANGUAGE",headerReq.eAcceptLanguage);
   eVar.Add("HTTP_ACCEPT_ENCODING",headerReq.eAcceptEncoding);
   eVar.Add("HTTP_USER_AGENT",headerReq.eUserAgent);
   eVar.Add("HTTP_HOST",headerReq.eHost);
   eVar.Add("HTTP_CONNECTION",headerReq.eConnection);
   eVar.Add("HTTP_REFERER",headerReq.eReferer);
   eVar.Add("HTTP_COOKIE",headerReq.eCookie);
  
   eVar.Add("CONTENT_LENGTH",headerReq.eContentLength);
   eVar.Add("CONTENT_TYPE",headerReq.eContentType);
   eVar.Add("SERVER_PROTOCOL",headerReq.eVersion);
   eVar.Add("REQUEST_METHOD",headerReq.eMethod);

   eVar.Add("SCRIPT_FILENAME",pathURI + headerReq.eURI);
   eVar.Add("SCRIPT_NAME","/" + headerReq.eURI);
   eVar.Add("REQUEST_URI","/" + headerReq.eURI);
   eVar.Add("GATEWAY_INTERFACE","CGI/1.1");
   eVar.Add("QUERY_STRING",headerReq.eParameter);

   startInfo.FileName = proAppPHP;
   startInfo.RedirectStandardOutput = true;
   startInfo.UseShellExecute = false;
   startInfo.RedirectStandardInput = true;

   process.StartInfo = startInfo;
   process.OutputDataReceived += new DataReceivedEventHandler(ReadPHPHandler);
   nByteResponse = 0;
   return(process);
  }

    /// <summary>
    /// Capture outputs form PHP App
    /// </summary>
    /// <param name="sendingProcess">Useless parameter</param>
    /// <param name="outLine">Output string</param>
   private void ReadPHPHandler(object sendingProcess, DataReceivedEventArgs outLine)
  {
   // At end of output Data is null; Contains then throws and the catch skips that line.
   string strLine = outLine.Data;
   try{
    if(strLine.Contains("Status:"))
     status = strLine;
    if(strLine.Contains("Location:"))
     location = strLine;
    nByteResponse = nByteResponse + strLine.Length + 2;
    resPHP.Add(strLine + "\r\n");
   }catch(Exception){
   }
  }

    /// <summary>
    /// Replay PHP Output
    /// </summary>
    /// <param name="resPHP">Byte output</param>
    /// <param name="nbyte">Number of replacing chars</param>
    /// <returns>Replay message</returns>
    private byte[] replay(List<string> resPHP, int nbyte)
  {
   // Lines up to the first blank one are PHP headers and go to headPHP, and later lines are copied
   // as ASCII bytes. Example: "Content-type: text/html" (25 with CRLF), a blank line (2) and "hi"
   // (4) give nbyte 31 and a body array of 31 - 25 - 2 = 4 bytes.
   int pos = 0;
   for(int i = 0; i < resPHP.Count; i++){
    string linea = resPHP[i].Trim();
    if(linea.Length > 0){
     headPHP = headPHP + resPHP[i];
    }else{
     pos = i + 1;
     break;
    }
   }
   byte[] contResponse = new byte[(nbyte - headPHP.Length - 2)];
   int kIter = 0;
   try{
    for(int j = pos; j < resPHP.Count; j++){
     byte[] replay = System.Text.Encoding.ASCII.GetBytes(resPHP[j]);
     for(int i = 0; i < replay.Length; i++){
      contResponse[kIter] = replay[i];
      kIter++;
     }
    }
   }catch(Exception){
   }
   return (contResponse);
  }

  //Send browser
    /// <summary>
    /// Repòly Request
    /// </summary>
    /// <param name="htmlPage">Data bytes</param>
   private  void webResponse(byte[] htmlPage)
  {

   //Response
   string errPHP = "200 OK";
   // For PHP the status comes from a "Status:" header: "Status: 302 Found" splits at ':' into "
   // 302 Found", trimmed to "302 Found"; otherwise "200 OK" is used.
   if(phpHead){
    string[] headForm = headPHP.Split(new char[]{'\n'});
    foreach(string linPHP in headForm){
     if(linPHP.Contains("Status:")){
      string[] par = linPHP.Split(new char[]{':'});
      errPHP = par[1].Trim();
      break;
     }
    }
   }
   string webFrame = "";
   webFrame = headerReq.eVersion + " " + errPHP + "\r\n";
   webFrame = webFrame + "Server: " + headerReq.eServer + "Vers 60 21/08/2024" + "\r\n";
   if(headerReq.eETag.Length > 0){
    webFrame = webFrame + "ETag: " + headerReq.eETag + "\r\n";
   }
   if(headerReq.eAcceptRanges.Length > 0){
    webFrame = webFrame + "Accept-Ranges: " + headerReq.eAcceptRanges + "\r\n";
   }
   webFrame = webFrame + "Content-Length: " + htmlPage.Length + "\r\n";
   // Keep-Alive is sent only when Connection contains "Keep-Alive" (case-sensitive); eKeepAlive
   // has a default, so it is present unless the client sent an empty one.
   if(!(headerReq.eConnection.IndexOf("Keep-Alive").Equals(-1))){
    if(headerReq.eKeepAlive.Length > 0){
     webFrame = webFrame + "Keep-Alive: " + headerReq.eKeepAlive + "\r\n";
    }
   }
   webFrame = webFrame + "Connnection: " + headerReq.eConnection + "\r\n";
   // PHP responses carry the script's own headers verbatim instead of a Content-Type line.
   if(phpHead){
    webFrame = webFrame + headPHP;
   }else{
    webFrame = webFrame + "Content-Type: " + headerReq.eAccept + "\r\n";
   }
   webFrame = webFrame + "\r\n";
   try{

    sesWeb.txSocket(webFrame);
    // Headers go as text, then the body as raw bytes.
    sesWeb.txTCPHex(htmlPage);
   }catch(Exception){
   }
   int timeOut = timeout;
   string keepAlive = headerReq.eKeepAlive;
   int newPos = 0;
   // The timeout is twice the number in the part before the first comma: the default "timeout=5
   // ,max=120" gives strTime "timeout=5" and a timeout of 10. Without a comma or "timeout=" the
   // default stays.
   if((newPos = keepAlive.IndexOf(",")) != -1 && keepAlive.IndexOf("timeout=") != -1){
    string strTime = keepAlive.Substring(0,newPos).Trim();
    newPos = 0;
    if((newPos = strTime.IndexOf("=")) != -1){
     try{
      timeOut = Convert.ToInt32(strTime.Substring((newPos + 1))) * 2;
     }catch(Exception){
     }
    }
   }
   closeConn(timeOut);
  }

    /// <summary>
    /// Close TCP comnection
    /// </summary>
    /// <param name="timeout">Timeout to close</param>
   private  void closeConn(int timeout)
  {

   // Arms the session timeout with the given value; when Connection lacks "Keep-Alive", a second
   // call sets 4.
   sesWeb.startTimeout(timeout);
   if(headerReq.eConnection.IndexOf("Keep-Alive") == -1){
    sesWeb.startTimeout(4);
   }
  }

    /// <summary>
    /// kill thm object
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void killer()
   {
    // Ends the worker loop after its current pass, clears a pending POST so no partial body is
    // carried over, and kills the session; failures, e.g. no session set, are swallowed.
    endthr = false;
    isPostComplete = true;
    try{
     sesWeb.killer();
    }catch(Exception){
    }
   }

    /// <summary>
    /// Get Web Session Object
    /// </summary>
    /// <returns>SessionServer<HTTPServer> session</returns>
    [MethodImpl(MethodImplOptions.Synchronized)]
  public  SessionServer<HTTPServer> getSesWeb()
  {
   // Synchronized methods lock on this instance, so server threads and this handler never run
   // these accessors at the same time.
   return(sesWeb);
  }

    /// <summary>
    /// Set Web Session Object
    /// </summary>
    /// <param name="session">SessionServer<HTTPServer> session</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
   public void setSesWeb(SessionServer<HTTPServer> session)
  {
   sesWeb = session;
  }

    /// <summary>
    /// Get Handler ID
    /// </summary>
    /// <returns>ID Handling</returns>
    [MethodImpl(MethodImplOptions.Synchronized)]
   public long getHandID()
  {
   return(handID);
  }

    /// <summary>
    /// Set Handler ID
    /// </summary>
    /// <param name="id">Handling ID</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void setHandID(long id)
  {
   // Also starts the worker thread, so the session must already be set; each call starts another
   // thread.
   handID = id;
   endthr = true;
   manProc = new WorkerProc(this);
   thrProc = new Thread(manProc.runProc);
   thrProc.Name = "HandWeb " + handID; 
   thrProc.Start();
  }

    /// <summary>
    /// Set Buffer WEB Data
    /// </summary>
    /// <param name="record">String to be set</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
   public void setBufData(string record)
  {
   handBufDATAWeb.WriteBuf(record);
  }
  
  //HTTPServer
    /// <summary>
    /// Set Working Dir WEB
    /// </summary>
    /// <param name="epathURI">Path URI server</param>
   public  void setPathURI(string epathURI)
  {
   pathURI = epathURI;
  }

    /// <summary>
    /// Set Working Dir PHP
    /// </summary>
    /// <param name="epathPHP">Path PHP server</param>
   public  void setPathPHP(string epathPHP)
  {
   pathPHP = epathPHP;
  }

    /// <summary>
    /// Set Manager Operation
    /// </summary>
    /// <param name="emanRequest">Manager Object</param>
   public void setEnvironment(object emanRequest)
  {
   manRequest = emanRequest;
  }
  /// <summary>
  /// Takes at most one record per pass, about every millisecond, and handles it to completion. A
  /// later record therefore waits until the response, including any PHP run, is sent. The loop
  /// exits once killer clears endthr.
  /// </summary>
  private class WorkerProc{
   private  HandleBrowser<EV> handleBrowser;
   public  WorkerProc(HandleBrowser<EV> handWeb)
   {
    handleBrowser = handWeb;
   }

   public void runProc()
   {
    do{
     try{
      if(!(handleBrowser.handBufDATAWeb.isEmpty())){
       handleBrowser.webRequest((string)handleBrowser.handBufDATAWeb.ReadBuf());
      }
     }catch(Exception){
     }
     try{
      Thread.Sleep(1);
     }catch(Exception){
     }
    }while(handleBrowser.endthr);
   }
  }
 }
}
