/*
 * Runs a small HTTP server on top of ServerTCP and hands each connection to a HandleBrowser. The
 * constructor reads directories and a handler type from PropertyHTTP and creates the handler by
 * reflection. When SignalState.isFlsecur() is true, it also binds the listener, starts a read
 * thread and a timer thread, and calls the handler's initWeb. ServerTCP calls conSockServer on
 * connect and disconnect, and new handlers go into listBrowser. The read thread feeds each handler
 * its socket text, and the timer thread prunes handlers whose socket is gone; setStrTTS must run
 * before the constructor, which reads strTTS.
 */
using System;
using System.Net.Sockets;
using solvaZa.objectTTS;
using solvaZa.socketIP;
using solvaZa.userTTS;
using solvaZa.machine;
using System.Threading;
using solvaZa.manHTTP;
using System.Collections.Generic;
using System.Reflection;

namespace solvaZa.manHTTP
{
 public class HTTPServer{
  private string userWeb;
  private string passWeb;
  public static int stateWEB = 2;

  public static StrTTS strTTS = null;

  private  ServerTCP<HTTPServer> serverHTTP = null;
  /// <summary>
  /// Shared by the accept callback and both worker threads; additions and removals take a lock on
  /// the list itself.
  /// </summary>
  public  List< HandleBrowser<ManRequest> > listBrowser = null;
  private  WorkerQue readQue = null;
  private  Thread thrReadQue = null;
  private  TimerServer timerServer = null;
  private  Thread thrTimer = null;
  
  /// <summary>
  /// PropertiesHTTP
  /// </summary>
  public  volatile bool endthr = false;
  private string localIP = "";
  private  int port = 80;

  /// <summary>
  /// Incremented before each new handler takes its ID, so the first connection gets 1.
  /// </summary>
  private  long handlID = 0;
  private string worDirectory = "";
  private string phpDirectory = "";
  private HandleUp handleUp = null;
  private Ttsman objMan = null;
  
  /// <summary>
  /// Instance of the configured handler type: its initWeb runs once in the constructor and every
  /// HandleBrowser receives it through setEnvironment.
  /// </summary>
  private object handle = null;
  private Type clHandle = null;
  
  private PropertyHTTP handlePro = null;

  private class HandleUp{
   public Type handClass;
  }
  
  /// <summary>
  /// Builder
  /// </summary>
  /// <param name="elocalIP">string local IP</param>
  /// <param name="eport">int port</param>
  /// <param name="eHandlepro">PropertiesHTTP</param>
   public  HTTPServer(string elocalIP, int eport, PropertyHTTP eHandlepro)
  {
   localIP = elocalIP;
   if(localIP.Equals("AUTO")){
    localIP = "";    
   }   
   port = eport;
   handlePro = eHandlepro;
   // Failures here are swallowed; with no properties handleUp stays null, so the next
   // CreateInstance throws as well and handle stays null.
   try{
    // The separator lets HandleBrowser build paths by plain concatenation, e.g. "www" becomes
    // "www/" before "index.php" is appended.
    worDirectory = handlePro.workingDirHTTP + System.IO.Path.DirectorySeparatorChar;
    phpDirectory = handlePro.phpDirHTTP + System.IO.Path.DirectorySeparatorChar;
    handleUp = new HandleUp();
    handleUp.handClass = handlePro.handClassHTTP;
   }catch(Exception){
   }

   try{
    handle = Activator.CreateInstance(handleUp.handClass);
    clHandle = handle.GetType();
   }catch(Exception){
   }

    if(SignalState.isFlsecur()){
    objMan = strTTS.getTtsManInst();
    listBrowser = new List<HandleBrowser<ManRequest>>();
    serverHTTP = new ServerTCP<HTTPServer>();
    serverHTTP.setExLocalHost(localIP);
    // Retries once a second with no limit, so the constructor blocks until the port can be bound.
    while(!serverHTTP.initialize(port,"serverHTTP",this)) {
      Thread.Sleep(1000);
    }
    // Must be true before the threads start: their do-while loops run one pass and then exit when
    // it is false.
    endthr = true;
    readQue = new WorkerQue(this);
    thrReadQue = new Thread(readQue.runReadQue);
    thrReadQue.Name = "HTTP_Server read Socket";
    thrReadQue.Start();
    timerServer = new TimerServer(this);
    thrTimer = new Thread(timerServer.runTimer);
    thrTimer.Name = "HTTP_Server timer";
    thrTimer.Start();

   stateWEB = 0;
    //execute INITWEB
    string retState = "";
    try{
     object[] argQueryReq = new object[] { objMan };
     // initWeb is found by name and called with the Ttsman instance; a missing method or a failure
     // inside it is swallowed.
     retState = (string)clHandle.GetMethod("initWeb").Invoke(handle, argQueryReq);
    }catch(Exception){
    }
   } else {
       // In this branch no listener or threads exist and listBrowser stays null.
       SignalState.msgBox();
   }
  }

   //========================================
   //Query for Server connection
    public class WorkerQue{
     private HTTPServer server = null;
     public WorkerQue(HTTPServer eServer)
     {
      server = eServer;
     }

     /// <summary>
     /// About every millisecond, reads each handler's session and queues any non-empty text into
     /// that handler's buffer, where its worker thread parses it. The count is taken once per pass.
     /// </summary>
     public void runReadQue()
    {
     do{
      try{
       int nSock = server.listBrowser.Count;
       for(int i=0; i < nSock; i++){
        HandleBrowser<ManRequest> handWeb = server.listBrowser[i];
        try{
         SessionServer<HTTPServer> sesWeb = handWeb.getSesWeb();
         string webData = sesWeb.getSocket();
         if(webData.Length > 0){
          handWeb.setBufData(webData);
         }
        }catch(Exception){
        }
       }
      }catch(Exception){
      }
      try{
       Thread.Sleep(1);
      }catch(Exception){
      }
     }while(server.endthr);
    }
   }

   //QTimer
    public class TimerServer{
     private HTTPServer server = null;

     public TimerServer(HTTPServer eServer)
     {
      server = eServer;
     }

     /// <summary>
     /// About every ten milliseconds, kills and removes each handler whose session no longer has a
     /// TCP socket.
     /// </summary>
     public void runTimer()
    {
     do{
      try{
       int nSock = server.listBrowser.Count;
       for(int i=0; i < nSock; i++){
        HandleBrowser<ManRequest> handWeb = server.listBrowser[i];
        SessionServer<HTTPServer> sesWeb = null;
        try{
         sesWeb = handWeb.getSesWeb();
         Socket sckTcp = sesWeb.getSocketTcp();
         if(sckTcp == null){
          handWeb.killer();
          // the list changes only under its lock: the accept thread adds to it meanwhile
          lock(server.listBrowser) server.listBrowser.RemoveAt(i);
          // The bound is refreshed after a removal so the loop does not index past the shortened
          // list.
          nSock = server.listBrowser.Count;
          i = 0;
         }
        }catch(Exception){
        }
       }
      }catch(Exception){
      }
      try{
       Thread.Sleep(10);
      }catch(Exception){
      }
     }while(server.endthr);
    }
   }

   //========================================
   //SocketCon
    public void conSockServer(string name, bool conn, SessionServer<HTTPServer> session)
   {
    // Only sessions whose name contains "serverHTTP", the name given to initialize, are handled.
    // On connect, setSesWeb comes before setHandID because setHandID starts the worker thread that
    // uses the session. On disconnect the matching handler, found by reference, is killed but
    // stays in listBrowser until TimerServer removes it.
    try{
     if(conn){
      if(!(name.IndexOf("serverHTTP").Equals(-1))){
       HandleBrowser<ManRequest> handWeb = new HandleBrowser<ManRequest>(objMan);
       handlID = handlID + 1;
       try{
        handWeb.setSesWeb(session);
        handWeb.setHandID(handlID);
        handWeb.setPathURI(worDirectory);
        handWeb.setPathPHP(phpDirectory);
        handWeb.setEnvironment(handle);
       }catch(Exception){
       }
       lock(listBrowser) listBrowser.Add(handWeb);
      }
     } else {
      if(!(name.IndexOf("serverHTTP").Equals(-1))){
       int nLis = listBrowser.Count;
       for(int i=0; i<nLis; i++){
        try{
         HandleBrowser<ManRequest> handWeb = listBrowser[i];
         SessionServer<HTTPServer> sesWeb = null;
         sesWeb = handWeb.getSesWeb();
         if (session == sesWeb){
          handWeb.killer();
          break;
         }
        }catch(Exception){
        }
       }
      }
     }
    }catch(Exception){
    }
   }

    public static void setStrTTS(StrTTS estrTTS){
     strTTS = estrTTS;
    }
  }
}
//========================================
//HTTP Properties
namespace solvaZa.manHTTP
{
 /// <summary>
 /// Plain holder of the three values the HTTPServer constructor reads once: handler type, web root
 /// and the directory holding php-cgi.
 /// </summary>
 public class PropertyHTTP{
  private Type handClass;
  private string workingDir;
  private string phpDir;

  public Type handClassHTTP{
   get{
    return handClass;
   }

   set{
    handClass = value;
   }
  }
  public string workingDirHTTP{
   get{
    return workingDir;
   }

   set{
    workingDir = value;
   }
  }

  public string phpDirHTTP{
   get{
    return phpDir;
   }

   set{
    phpDir = value;
   }
  }
 }
}
