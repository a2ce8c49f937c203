using UnityEngine; 
using System.Collections;

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;


/// <summary>
/// Runs a small HTTP server on background threads. Client threads queue actions in arrActions, and
/// Update hands them to the game logic on the main thread. Each polling client gets back the
/// replies queued for it in arrActionsToClient.
/// </summary>
public class Webserver : MonoBehaviour
{
	#region privat globals
	//--% List of global privat fields, methodes etc
	private string baseWebPathAsset="";
	private int messageId=0;
	private int port=80;
	private bool debugThis=false;
	private string loadDataFromType="applicationfolder";
	private string currentIpAddress="";
	#endregion
	
	#region public globals
	//--% List of global  public fields, methodes etc
	public bool prefUserInteraction=false;
	
	//--% listen for objects in Unity3D like a gameobject and  GetComponent( script)
	public GameObject gameLogicObject;
	public GameLogic gameLogicObjectScript;
	private UnityEngine.Object[] poolDocuments;
	public ArrayList arrActions=ArrayList.Synchronized(new ArrayList());
	public ArrayList arrActionsToClient=ArrayList.Synchronized(new ArrayList());
	public int  arrayActionIndex=0;
	public int  arrayActionToClientIndex=0;

	
	public TextAsset htmlIndex;

	public class ActionToWebserverClient
	{
	 	public string strClient=""; 
		public string strAction="";
		public bool flagDone=false;
	}
	#endregion

	#region private methodes

	//--% List of all private methodes
	private UnityEngine.Object GetPooledDocumentByName(string filename)
	{
		foreach (UnityEngine.Object obj in poolDocuments)
  		{
                if(obj.name.Equals(filename))
                {
                	return obj;
                } // if(obj.name.Equals(filename))
 		} //  foreach (Object obj in poolDocuments)	
		return null;
	}

	private string GetPooledObjectType(string fileName)
	{
		return GetMimeTypeByFilename(fileName);
	}

	/// <summary>
	/// The match is case-sensitive and uses the text after the last dot. Extensions not listed give
	/// "".
	/// </summary>
	private string GetMimeTypeByFilename(string fileName)
	{
		int dotPosition = fileName.LastIndexOf(".");
		if(dotPosition!=-1)
        {
               string fileType = fileName.Substring( dotPosition+1);
               if(fileType.Equals("html"))
               {
                    return "text/html";
               }
               if(fileType.Equals("txt"))
               {
                    return "text/plain";
               }
               if(fileType.Equals("css"))
               {
                    return "text/css";
               }
               if(fileType.Equals("js"))
               {
                    return "text/plain";
               }               
               if(fileType.Equals("png"))
               {
                    return "image/png";
               }

               if(fileType.Equals("wav"))
               {
                    return "audio/wav";
               }
               if(fileType.Equals("mp3"))
               {
                    return "audio/mpeg3";
               }
                          
		}
		return "";
	}
	
	private void Start ()
	{
		if(debugThis==true)
			print("Webserver.StartUp()");
		
		// ** Defaults Desktop
        // -------------------
        // OSX = desktop.app/Contents/
        // WIN = desktop_Data/
        // Linux = current folder 	

        // manual path
        // ----------
        baseWebPathAsset=""+Application.dataPath+"/Resources/htdocs/";

        // In the editor, and on players other than macOS and Windows, the path stays at
        // Resources/htdocs under dataPath.
        if(Application.isEditor==true)
        {
         if(debugThis==true)
			print("Webserver.EDITOR-EDITOR-EDITOREDITOREDITOREDITOR");
        }
        else
        {
           // Outside the editor find the path automatically
           if(loadDataFromType=="applicationfolder")
            {
                if(Application.platform==RuntimePlatform.OSXPlayer)
                {
                   baseWebPathAsset=""+Application.dataPath+"";
                 
                   string separator=""+Path.DirectorySeparatorChar;
                   
                   int separatorPosition=baseWebPathAsset.LastIndexOf(separator);
                   
                   if(separatorPosition!=-1)
                   {
                    // On macOS this cuts two levels off dataPath so files are served from the
                    // folder that holds the .app. Example: "/Games/X.app/Contents" becomes
                    // "/Games/X.ap" here, then "/Games" on the next cut, then "/Games/" after the
                    // separator is added.
                    baseWebPathAsset=baseWebPathAsset.Substring(0,  separatorPosition-1);
                    separatorPosition=baseWebPathAsset.LastIndexOf(separator);
                    if(separatorPosition!=-1)
                    {
                    baseWebPathAsset=baseWebPathAsset.Substring(0,  separatorPosition);
                    }
                   }
                   
               baseWebPathAsset=baseWebPathAsset+separator;

                }
                if(Application.platform==RuntimePlatform.WindowsPlayer)
              {
                  // On Windows the files are served straight from the data folder.
                  baseWebPathAsset=""+Application.dataPath+""+Path.DirectorySeparatorChar;
              }

            } // if(loadDataFromType=="applicationfolder")
        } 
        print("Webserver.UsedPath="+baseWebPathAsset);
	}

    private void Update()
    {
        // Only entries from arrayActionIndex up to the count taken here are handled. Anything a
        // client thread adds after that count waits for the next frame. arrActions is never
        // emptied, so the index only grows.
        int lenArr = arrayActionIndex;
        int lenArrCounter = arrActions.Count;
        if (lenArr < lenArrCounter)
        {
            string found = string.Empty;
            for (int i = lenArr; i < lenArrCounter; i++)
            {
                found = (string)arrActions[i];

                // SendMessage is a Unity call, so it has to run here on the main thread and not in
                // the client threads.
                gameLogicObjectScript.SendMessage("InputServiceToGameLogicDoActionWebserver", found);

            }
            arrayActionIndex = lenArrCounter;
            
        }
    }

	
	public void OnDestroy()
	{
		tcpListener.Server.Close();
		listenThread.Abort();
		tcpListener.Server.Close();
	}


  
    public void SetPort( int newPort)
    {
       print("WebServer.SetPort( "+newPort+" )");
       port=newPort;
    }
    public void SetIP( string icurrentIpAddress)
    {
       print("WebServer.SetIP( "+icurrentIpAddress+" )");
       currentIpAddress=icurrentIpAddress;
    }
    #endregion	
    TcpListener tcpListener;
	Thread listenThread;
	Thread clientThread;
	
	#region public methodes
	public void StartServer()
	{
       // Listens on all interfaces. SetPort only takes effect if it is called before this.
       tcpListener = new TcpListener(IPAddress.Any, port);
       listenThread = new Thread(new ThreadStart(ListenForClients));
       // As a background thread it does not keep the process alive on exit.
       listenThread.IsBackground=true;
       listenThread.Start();
	}

	
	private void ListenForClients()
	{
	   
       try{
	       tcpListener.Start();
	     } // try tcp
	    catch(SocketException)
	    {
	       print("Sorry could not start (expception)");
	       return;
	    } // catch tcp
	    
	   while(true)
	   {
		  //blocks until a client has connected to the server
		  TcpClient client = tcpListener.AcceptTcpClient();
          
          //create a thread to handle communication with connected client
          clientThread = new Thread(new ParameterizedThreadStart(HandleClientComm));
          clientThread.Start(client);
      	} // while true
  	 
	} // private void ListenForClients()
	
	private void HandleClientComm(object client)
	{   
	    const bool flagDebugLocal=false;
	    
        TcpClient tcpClient=(TcpClient)client;
        NetworkStream clientStream = tcpClient.GetStream();

        byte[] message = new byte[4096];
        int bytesRead;
	   
	    bool keepReading=true;
        while(keepReading==true)
        {
                bytesRead = 0;

                try
                {
				   //blocks until a client sends a message
				   bytesRead = clientStream.Read(message, 0, message.Length);
				    messageId++;
				   string request=ByteArrayToString(message);
				    if(flagDebugLocal==true) 
				   		print("Webserver GET ");
				   int getIsAtPos=request.IndexOf("GET /");
					if(getIsAtPos!=-1)
				    {
				               string web_QueryFileParams="index.html";
				               string web_QueryFile="index.html";
				               string web_QueryParams="";
				               // out var for a web-- service-client
				               string web_ParamClient="";
				               
				               // Example: "GET /index.html?action=123_fire HTTP/1.1" leaves
				               // "index.html?action=123_fire HTTP/1.1". The text before the first
				               // space is the file plus its query.
				               string requestLine=request.Substring(request.IndexOf("GET /")+("GET /".Length));
				               int posOfAfterHttpClosed=requestLine.IndexOf(" ");		               
				               if(posOfAfterHttpClosed!=-1)
				               {   
				                  web_QueryFileParams=requestLine.Substring(0,  posOfAfterHttpClosed);
				                  web_QueryFile=web_QueryFileParams;
				                  // if request is empty set it to index.html
				                  if(web_QueryFile.Equals(string.Empty))
				                  {
				                    web_QueryFile="index.html";
				                  }	
							      // If equests with a ? is a params else return ""
						          int findParams=web_QueryFile.IndexOf("?");
						          if(findParams!=-1)
						          {
						             // Strip generate index.html?params to index.html -------------	
						             web_QueryFile=web_QueryFileParams.Substring(0, findParams);
						             
						             // Strip params to a string
						             web_QueryParams=web_QueryFileParams.Substring(findParams+1);
						             // Only ":" and "," are decoded. Every other percent escape
						             // stays as sent.
						             web_QueryParams=web_QueryParams.Replace("%3A", ":");
						             web_QueryParams=web_QueryParams.Replace("%2C", ",");
						             
						             //style=/css/style.css, control=/foo/galg.fsg,...
						             // Strip last part if the params is marked as action=
						             // save for later use [?action=the command] is a command
						             // that has been carried to the unity3d engine	
						             // example   /index.html?action=shooting --> shooting		             
						             if(web_QueryParams.IndexOf("action=")==0)
						             {

						       				// Index of action=
						             		int indexOfAction=web_QueryParams.IndexOf("action=");
						       				
						       				// Take out after action=XXX
						             		string strAfterActionEqual=web_QueryParams.Substring(indexOfAction+"action=".Length);
						             		
						             		string actionClientName="";
						             		
						             		/*	
						             		Will find the action name and the action client 
						             		http://xxx.xxx.xxx.xxx/?action=12344321_fire
						             		will give "12344321" as action client and "fire" as the command.
						             		*/					             		
						             		int indexOfUnderscore=strAfterActionEqual.IndexOf("_");
						             		// Without an underscore the whole value is the command
						             		// and the client name stays empty, so the client key
						             		// ends in "_".
						             		if(indexOfUnderscore!=-1)
						             		{
						             		   actionClientName=""+strAfterActionEqual.Substring(0,  indexOfUnderscore);
						             		   string strClientAfter=""+strAfterActionEqual.Substring(indexOfUnderscore+1);
						             		   strAfterActionEqual=strClientAfter;
						             		} // _ underscore found
						             		
						             		web_ParamClient=((IPEndPoint)tcpClient.Client.RemoteEndPoint).Address.ToString()+"_"+actionClientName;

						                 	string clientToAdd="/["+strAfterActionEqual+"]/"+web_ParamClient+"/";
						                 	
						             		const bool flagDebugWebActionClient=false;
						                	if(flagDebugWebActionClient==true)
						                	 print("Webserver.AddnewActionFromWebservice: "+clientToAdd);
						             
						                	// add a new action to queue for the main unity3d engine( game-loop ) to read
						                	// the game engine can run at 100 hz or 60 or 30 or 12 hz etc it will read all 
						                	// actions in the main look. (Tick and lock)
						                	 AddNewAction( clientToAdd); 
						             } // params is found  ?action=x_y
						          } // if no params found
				               } //  if(posOfAfterHttpClosed!=-1)

						       const bool flagDebugRequestParams=false;
						       if(flagDebugRequestParams)
						          print("Webserver.REQUEST: "+web_QueryFileParams+"   ["+web_QueryFile+"]?["+web_QueryParams+"]");
                               
                               // Each connection serves a single request and is then closed. The
                               // break further down leaves the loop as well.
                               keepReading=false;

						       string http_header=""; 
            					
            					if(flagDebugLocal==true)  
						       	print("Webserver GET A");

						       
						       
						       string webServeFolder="";
						       
						       webServeFolder=baseWebPathAsset+web_QueryFile;
						       
						       
						       const bool flagDebugWebPath=false;
						       if(flagDebugWebPath==true)
						       	 print("Webserver path:"+webServeFolder);

		                      if(flagDebugLocal==true)
						       	 print("Webserver.Repsonse: Start");
						       
						       if(web_QueryFile.IndexOf("index.service.html" )!=-1)
						       {

						            bool flagDebugServiceCall=false;
						                
						            if(flagDebugServiceCall==true)
						              print("Webserver.index.service.html");
						            
						             // service call / service for events  web--gameengine
						             // Returns the actions queued for this client by AddNewActionToClient.
						             
						             // Response as html headers
						             http_header=string.Empty;
						             http_header+="HTTP/1.0 200 Found\r\n";
						             http_header+="Server: nanogames version 0.5\r\n";               					              
						             http_header+="Content-Type: text/html\r\n";
						             http_header+="\r\n";
						             
						             // Construct the a client string  <ip-addr>_<unique id from c#>
						             // Example: 
						             // GET /?action=12344321_fire HTTP/1.1
						             // action=12344321_fire ---> 12344321 is the unique c#/.net/iphone id
						        	 string webfrontendClientStr=""+web_ParamClient;
						        	 // When user interaction is off, a service request gets no
						        	 // response at all before the connection closes.
						        	 if(prefUserInteraction==true)
						        	 {
						             Webserver.ActionToWebserverClient tmpActionClient; 
						             do
						             {
						                // Every open action for this client is drained into one
						                // response. Example: actions "a" and "b" give the body
						                // "a|b|".
						                tmpActionClient=  GetNextOpenActionForClient( webfrontendClientStr);
						                if(tmpActionClient!=null)
						                {
						                   // The service has to be aware that the lines is build with 
						                   // the attribut |<line>\n .
						                   //style/colors/terror/simpel|display/separators/1|
						                   http_header+=tmpActionClient.strAction+"|";
						                } // if(found is not empty)
						            } while(tmpActionClient!=null);
						            SendMessage( clientStream, http_header);
						        	 } // user interaction activated
						            
						       } // if(webServeFolder.Equals("index.service.html")==true)
						       
						       
						       // Send a regular html response for a file, pages and graphics binary 
						       if(web_QueryFile.IndexOf("index.service.html")==-1)
				               {
				                  
						      // Check the old folder a request
						      if( IsPathInsideBaseFolder( webServeFolder)==false || System.IO.File.Exists( webServeFolder)==false)
						      {
						        if(flagDebugLocal==true)
						       	 print("Webserver.Respons: Not found "+webServeFolder);
						       	   // Goto the main index.html if not found
						           web_QueryFile="index.html";
						      	   webServeFolder=baseWebPathAsset+web_QueryFile; 
						      }

						      
						      // If index.html is missing too, nothing is sent and the connection
						      // just closes.
						      if( System.IO.File.Exists( webServeFolder)==true)
						      {
						      
						       if(flagDebugLocal==true)
						       	 print("Webserver.Repsonse: found "+webServeFolder);
						       	 
						       string mimeType=GetMimeTypeByFilename(web_QueryFile);
						       
						       // An unknown extension is treated as text, so it also goes through
						       // placeholder replacement.
						       if(mimeType.Equals(""))
						       {
						        mimeType="text/plain";
						       } // if empty 
						       if(mimeType.Equals("text/plain")==true || mimeType.Equals("text/html")==true || mimeType.Equals("text/css")==true )
						       {

						       // Response as html headers
						       http_header="";
						       http_header+="HTTP/1.0 200 Found\r\n";
						       http_header+="Server: nanogames version 0.5\r\n";
						       
						        if(flagDebugLocal==true)
						       			print("Webserver.response. MimeType: "+mimeType);
						       		
						       	http_header+="Content-Type: "+mimeType+"\r\n";
						       	http_header+="\r\n";
						       		
						       			// Text responses carry no Content-Length. The end of the
						       			// body is marked by closing the connection.
						       			SendMessage(  clientStream, http_header);
						       			
						       			  // just grab the text file as is
						       			  // can be used for simpel esay html template coding
						       			  StreamReader read =new StreamReader(webServeFolder);
						       			  string readHtmlTemplate=read.ReadToEnd();
						       			  read.Close();
						       			  
						       			  // Replace the path like http://xxx.xxx.xxx.xxx/
						       			  readHtmlTemplate=readHtmlTemplate.Replace("[GameEngineIPSlash]", "http://"+currentIpAddress+":"+port+"/");
						       			  string prefUserInteractionStr="false";
						       			  if(prefUserInteraction==true)
						       			  {
						       			 	prefUserInteractionStr="true";
						       			 	 } // user interaction activated?
						       			  readHtmlTemplate=readHtmlTemplate.Replace("[GameEngineInteraction]", prefUserInteractionStr);
						       			  
						       			 
						       				 SendMessage(  clientStream, readHtmlTemplate);
						       			  
						       } // if(mimeType.Equals("text/plain")==true)
						       else
						       {
						       
						       	 if(flagDebugLocal==true)
						                print("Webserver.Repsonse: found send binary! ");
						               
						              System.IO.FileInfo webFileResponse=new System.IO.FileInfo(webServeFolder);
						              
						              long content_length = webFileResponse.Length;
						              
						              http_header="";
						              http_header+="HTTP/1.0 200 Found\r\n";
						              http_header+="Server: nanogames version 0.5\r\n";

						              if(flagDebugLocal==true)
						              print("Webserver.response. MimeType: "+mimeType);
						       		
						              http_header+="Content-Type: "+mimeType+"\r\n";
						              // The length comes from the file size on disk, and the
						              // header is sent before any body bytes.
						              http_header+="Content-Length: "+content_length+"\r\n";
						       		  http_header+="\r\n";
						       		   SendMessage(  clientStream, http_header);
						       			  
						       			  
						              using(System.IO.Stream input_stream=System.IO.File.OpenRead(webServeFolder))
						              {

						             int buffer_length=255;
						             int bytes_read=0;
						             int total_bytes=0;
						             byte[] buffer=new byte[buffer_length];
						             BinaryWriter bw = new BinaryWriter(clientStream);
						             
						             
						             while ((bytes_read=input_stream.Read(buffer, 0, buffer_length-1))!=0)
						             {
						              total_bytes+=bytes_read;
						              if(bytes_read==buffer_length)
						              {
						                  bw.Write(buffer);
						              } // write buffer size
						              else
						              {
						               // A partial chunk is copied into an array of its exact
						               // size, so only the bytes actually read are written.
						               byte[] partialBuffer=new byte[bytes_read];
						               Array.Copy( buffer, 0, partialBuffer, 0, bytes_read);
						               bw.Write(partialBuffer);
						               
						              } // write less  
						             } // while 
						              } // using input_stream


						             clientStream.Flush();
						       } // else send as binary
						       } // if( System.IO.File.Exists( webServeFolder)==true)
                     } // //if(webServeFolder.Equals("index.service.html")==false)
						  break;
						} // if index of get/ is found. 
                }	// try {
                catch
            	{
            		if(flagDebugLocal==true)
				       	print("Webserver.TCPServer.Error here 1");
                	//a socket error has occured
                    break;
                }
                
                
                // This is reached only when no "GET /" was found. A zero-byte read means the
                // client closed the connection.
                if(bytesRead==0)
                {
                    //the client has disconnected from the server
                      if(flagDebugLocal==true) 
				       	 print("Webserver.TCPServer.Disconnected 2");
                    break;
                }
        }// while keepReading
 
        // Closing the connection is what ends a text response for the browser.
        tcpClient.Close();
	} // private void HandleClientComm(object client)
	#endregion
	
	
	
	
    #region public interface
    /// <summary>
    /// Always returns an empty string.
    /// </summary>
    public string GetNextAction()
    {
      return "";
    } // public string GetNextAction()
    
    
    /* 
       let any other script add a new action to queue 
       That will help the user to be able to be use send  and 
       see and react of events see in the main loop of the 
       unity enigne
     */
    // Handled by ArrayList
    public void AddNewAction( string actionandvalue)
    {
         // Add new action to queue of already created actions
         // wait for unity ticks to call the update()-method 
        arrActions.Add(actionandvalue);
    } // public void AddNewAction

    // Handled by ArrayList
    public void AddNewActionToClient(string actionclient, string actionandvalue)
    {
    
    // Replies are queued only while user interaction is on. Otherwise they are dropped.
    if(prefUserInteraction)
      {
        Webserver.ActionToWebserverClient tmpObj=new Webserver.ActionToWebserverClient();
      
    
        tmpObj.strClient=actionclient;
        tmpObj.strAction=actionandvalue;
        arrActionsToClient.Add(tmpObj);
      }
    } // public void AddNewAction
    #endregion


  public Webserver.ActionToWebserverClient GetNextOpenActionForClient(string actionclient)
    {
     if(prefUserInteraction)
      {
      
     // Matching entries are marked done rather than removed, so each one is returned once, in the
     // order it was added, and the list keeps growing. Client threads poll at once, so each takes
     // the list's lock and keeps its own entry.
     lock(arrActionsToClient.SyncRoot)
     for(int i=0; i<arrActionsToClient.Count; i++)
     {
       Webserver.ActionToWebserverClient tmpObj=(Webserver.ActionToWebserverClient)arrActionsToClient[i];
       if(tmpObj.strClient.Equals(actionclient)==true &&  tmpObj.flagDone==false)
       {
         tmpObj.flagDone=true;
         return tmpObj;
       }
     }
     
      } // if(prefUserInteraction==false) 
     return null;
    }




    #region general utilities functions   

    //converts a string into an array of bytes
    private byte[] StringToByteArray(string str)
    {
        System.Text.ASCIIEncoding encoding=new System.Text.ASCIIEncoding ();
        return encoding.GetBytes(str);
    }
    /// <summary>
    /// A separator is appended to the base so that "/htdocs2/x" does not pass as inside "/htdocs".
    /// Any exception from path resolution counts as outside, and the caller then serves index.html.
    /// </summary>
    private bool IsPathInsideBaseFolder(string path)
    {
        try
        {
            // An empty base path is resolved against the current directory.
            string baseFull=Path.GetFullPath(string.IsNullOrEmpty(baseWebPathAsset) ? "." : baseWebPathAsset);
            if(!baseFull.EndsWith(""+Path.DirectorySeparatorChar))
            {
                baseFull+=Path.DirectorySeparatorChar;
            }
            string full=Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            return full.StartsWith(baseFull, StringComparison.Ordinal);
        }
        catch
        {
            return false;
        }
    }
    /// <summary>
    /// ASCII decoding turns bytes above 127 into "?".
    /// </summary>
    private string ByteArrayToString(byte[] arr)
    {
	    System.Text.ASCIIEncoding encoding=new System.Text.ASCIIEncoding ();
        return encoding.GetString(arr);
    }
    
    //sends a message to the client over the network stream
    private void SendMessage(NetworkStream clientStream, string msg)
    {
            // Text is sent as ASCII, so characters outside ASCII arrive as "?".
            System.Text.ASCIIEncoding encoding=new System.Text.ASCIIEncoding ();
            byte[] bytesToSend=encoding.GetBytes(msg);
            clientStream.Write(bytesToSend, 0, bytesToSend.Length);
            clientStream.Flush();
    }

    #endregion
 }
