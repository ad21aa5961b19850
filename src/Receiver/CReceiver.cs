/*
 * Connects a browser-side component to a CMC connection, keeps the browsing rules it receives, and
 * raises events that make the host browser navigate, quit, go home or show or hide its toolbar.
 * Init resets the state, starts a one-shot watchdog thread, opens a winsock connection, subscribes
 * ReceiveMessageEvent and sends a start message chosen by the mode that GetBHOMode reports.
 * Incoming messages either store the classroom and session objects, quit, or are turned into
 * "COMMAND=value" strings that a single dispatch loop applies to the shared fields under a lock on
 * this object. The host reads those fields through the getters, and after a LOADFRAMES command it
 * pulls each further frame by calling RequestFrames. GetBHOMode needs a subscriber before Init, or
 * the ActiveX browser mode is assumed.
 */
using System;
using System.Collections;
using Pridelio.ExternalApplicationUtil;
using Logger;
using CMCCommon;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using NFrameList;
using NCommandList;
using System.Text;
using System.Diagnostics;
using NBrowserTool;

namespace Receiver
{
	/// <summary>
	/// Implements the messaging interface, but incoming traffic is handled by ReceiveMessageEvent,
	/// which Init subscribes to the connection; the interface's ReceiveMessage does nothing.
	/// </summary>
	public class CReceiver : IExternalAppUtilMessagingInteface , IDisposable
	{
		
		/// <summary>
		/// reset is true for the first frame of LOADFRAMES and for GOTOURL, and false for later
		/// frames, "refresh" reloads and "about:blank". The literal URL "refresh" is sent to ask
		/// for a reload, not a navigation.
		/// </summary>
		public delegate void EventHandlerGoToFrame(string aURL, string aFrame, string aFramePostData, string aHeader, bool reset);
		public event EventHandlerGoToFrame GoToFrameEventHandler;

		public delegate void EventHandlerSetToolBar(int aValue);
		public event EventHandlerSetToolBar SetToolBarEventHandler;

		public delegate void EventHandlerIEQuit();
		public event EventHandlerIEQuit IEQuitEventHandler;

		public delegate void EventHandlerGoHome();
		public event EventHandlerGoHome GoHomeEventHandler;

		public delegate void EventHandlerStopNavigation();
		public event EventHandlerStopNavigation StopNavigation;

		/// <summary>
		/// The returned int is compared with BROWSER_MODE_ACTIVEXBROWSER and
		/// BROWSER_MODE_STUDENTBROWSER.
		/// </summary>
		public delegate int EventHandlerGetBHOMode();
		public event EventHandlerGetBHOMode GetBHOMode;

		public delegate void EventBrowsingModeChanged(bool a_bStrict);
		public event EventBrowsingModeChanged BrowsingModeChanged;

		public delegate void EventBrowseTimeout(int timeout);
		public event EventBrowseTimeout BrowsingTimeout;

		public delegate void EventChangeCurrentHomePage(string homeURL);
		public event EventChangeCurrentHomePage ChangeHomePage;

		// Message ids exchanged with the CMC connection.
		private const int MSG_SETTINGREQUEST = 0;
		private const int MSG_QUIT = 1;
		private const int MSG_SENDINFO = 2;
		private const int MSG_INITINFO = 3;
		private const int MSG_STUDENTBROWSERREADY = 14;
		private const int MSG_SENDINFO_TO_CMC = 15;
		private const int MSG_INTERNALBROWSERLOAD = 16;

		// Browser modes returned by GetBHOMode.
		private const int BROWSER_MODE_ACTIVEXBROWSER = 0;
		private const int BROWSER_MODE_STUDENTBROWSER = 1;

		private Boolean blockPopUp = false;
		private short browsingMode = -1; // browsingMode == -1 -> Browsing not strict nor open.
		private short followMode = 0; // followMode == 0 -> Do not follow Cockpit view, 1 -> Do follow Cockpit view
		/// <summary>
		/// Stays null until Init runs, and every UPDATELIST replaces it with a new list.
		/// GetAllowedHtml and FindUrlFromList read it, so they need Init to have run first.
		/// </summary>
		private ArrayList BlockAllowedUrlList; // list of blocking or allowing URLs depending on browsingMode
        private Boolean denyBrowsing = false; // Deny students web browsing.
		/// <summary>
		/// Index of the frame last sent to GoToFrameEventHandler. LOADFRAMES sets it to 0 and
		/// RequestFrames advances it; CLEARFRAME leaves it unchanged.
		/// </summary>
		private int frameCounter = 0;
		private CBrowserTool browserTool;
		private AppSideExtAppUtilConnection cmcConnection = null;
		/// <summary>
		/// oSession and oClassroom are stored by a MSG_SETTINGREQUEST message, sent back with every
		/// SendCommand, and checked by ConnectionTimer to decide whether a session was ever set up.
		/// </summary>
		private object oSession = null;
		private object oClassroom = null;
		/// <summary>
		/// Set true whenever a refresh is requested or strict mode starts with no frames; Init sets
		/// it false and the host can set it through SetSettingsRefreshed.
		/// </summary>
		private Boolean settingsRefreshed = false;
		private CFrameList frameList;
		/// <summary>
		/// Read once in Init; the later dispatch uses this cached value, while ConnectionTimer asks
		/// the event again.
		/// </summary>
		private int BHOMode;
		private Thread thread;

		public CReceiver()
		{

			WriteLog("receiver constructor");

		} //end constructor CReceiver

		/// <summary>
		/// Copies the delegate into a local, so the null test and the call use the same subscriber
		/// list even if it changes in between; with no subscriber the ActiveX browser mode is
		/// returned.
		/// </summary>
		private int RequestBHOMode()
		{
			EventHandlerGetBHOMode handler = GetBHOMode;
			return (handler != null) ? handler() : BROWSER_MODE_ACTIVEXBROWSER;
		} //end RequestBHOMode

		/// <summary>
		/// Everything runs inside one try, so a failure at any step is only logged and the caller
		/// cannot tell that the receiver is half initialised.
		/// </summary>
		public void Init(string strUrlParameters)
		{
			try
			{

			WriteLog("receiver Initialization");
			
			BlockAllowedUrlList = new ArrayList();
			browsingMode = -1; //default no browsinglimits
			followMode = 0; // default 0 = No follow cockpit view.
			blockPopUp = false;
			// The mode has to be known before the connection starts, because it decides which
			// start message is sent below.
			BHOMode = RequestBHOMode();
			denyBrowsing = false;
			frameList = new CFrameList();
			browserTool = new CBrowserTool();

			// Thread for checking CMC connection state.
			thread = new Thread(new ThreadStart(ConnectionTimer));
			thread.Start();
			
			WriteLog("CMC connection NOT alive, Connecting to CMC");
			// The "as" cast gives null if the connection is of another type; the next line then
			// throws and the catch below logs it.
			this.cmcConnection = ExternalAppUtilConnection.GetExtAppConnection(ExtUtilConnectionCommons.ConnectionType.CONNECTION_WINSOCK, this) as AppSideExtAppUtilConnection;
			this.cmcConnection.eventReceiveMessage += new AppSideExtAppUtilConnection.HandlerReceiveMessage(ReceiveMessageEvent);
			
			// Notifying that the external application has been connected to the CMC.
			WriteLog("Sending Start-message to CMC");
			// Student browser mode announces itself with MSG_STUDENTBROWSERREADY; every other mode
			// sends MSG_INTERNALBROWSERLOAD.
			if (this.BHOMode == BROWSER_MODE_STUDENTBROWSER) {
				WriteLog("BHOMode is StudentBrowser");
				this.cmcConnection.Start(MSG_STUDENTBROWSERREADY, null, null);
			}
			// GhostBrowser, don't reset the settings from CMC.
			else {
				WriteLog("BHOMode is GhostBrowser");
				this.cmcConnection.Start(MSG_INTERNALBROWSERLOAD, null, null);
			}
			this.settingsRefreshed = false;
			}
			// exceptions
			catch ( Exception e )
			{			
				WriteLog("CReceiver::Init() Exception: " + e.ToString());
			}
		} //end Init

		/// <summary>
		/// Always returns false and leaves both ref arguments as they were.
		/// </summary>
		public bool IsCMCConnection(ref string strDomain, ref string strWorkstationId)
		{
			return false;
		} //end IsCMCConnection

		/// <summary>
		/// Unsubscribes the handler, sends a stop with MSG_INTERNALBROWSERLOAD whatever the mode,
		/// and drops the connection; any exception is swallowed.
		/// </summary>
		public void ReleaseReceiver()
		{
			WriteLog("ReleaseReceiver(), Disconnect receiver from Crossroad ");

			try
			{
				this.cmcConnection.eventReceiveMessage -= new AppSideExtAppUtilConnection.HandlerReceiveMessage(ReceiveMessageEvent);
				if (this.cmcConnection != null)
				{
					this.cmcConnection.Stop(MSG_INTERNALBROWSERLOAD, null, null);
				}
				this.cmcConnection = null;
			}
			catch (Exception)
			{
			}
		} //end ReleaseReceiver

        /// <summary>
        /// Runs once on its own thread: after 10 seconds, if no classroom or session was stored by
        /// a MSG_SETTINGREQUEST and the current mode is student browser, it raises
        /// IEQuitEventHandler to close the browser.
        /// </summary>
        public void ConnectionTimer() {

			Thread.Sleep(10000);

			if ((oClassroom == null) || (oSession == null)) {
				if (RequestBHOMode() == BROWSER_MODE_STUDENTBROWSER) {
					IEQuitEventHandler?.Invoke();
				}
			}
        } //end ConnectionTimer
		
		/// <summary>
		/// Holds nothing to release, so Dispose only suppresses finalisation.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		//get incoming command
		public string ParseCMCCommand(string aMessage)
		{
			short i;
			string command = "";
		
			i = 0;
			if(aMessage.Length>0)
			{
				while(aMessage.Substring(i,1).CompareTo("=")!=0)
				{
					command = command + aMessage.Substring(i, 1);
					i = (short)(i + 1);
					if(i>=aMessage.Length)
					{
						break;
					}
				}
			}
			return command;
		}//end ParseCMCCommand
		
		public void WriteLog(String aLogLine)
		{
			LoggerClient.Log.LogInformation("Receiver", aLogLine);
		}//end WriteLog

		
		/// <summary>
		/// Returns everything after the first '=', keeping any later '='; "A=b=c" gives "b=c", and
		/// a string without '=' gives "".
		/// </summary>
		public string ParseCMCValue( string aMessage )
		{
			short i;
			string value = "";
			bool startCopying = false;
		
			i = 0;
			if(aMessage.Length>0)
			{
				while(true)
				{
					if(startCopying == true)
					{
						value = value + aMessage.Substring(i, 1);
					}
					// startCopying turns true only after the copy step above, so the first '='
					// itself is not copied.
					startCopying = (aMessage.Substring(i,1).CompareTo("=")==0 ? true : startCopying);
					i = (short)(i + 1);
					if(i >= aMessage.Length)
					{
						break;
					}
				} 
			}
			return value;
		}//end ParseCMCValue

		
		/// <summary>
		/// Replaces the six letters with markers and encodes as ASCII, so any other non-ASCII
		/// character arrives as '?'. The stored classroom and session go with the data, which makes
		/// a prior MSG_SETTINGREQUEST necessary for a meaningful send.
		/// </summary>
		public void SendCommand(string aMessage)
		{
			WriteLog("SendCommand to teacher, command: " + aMessage);

			aMessage = RemoveScandicLetters(aMessage);

			byte[] bData = System.Text.Encoding.ASCII.GetBytes(aMessage);
			
			this.cmcConnection.PassData(bData, MSG_SENDINFO_TO_CMC, this.oClassroom, this.oSession); 
			
			WriteLog("SendCommand success");
		} //end SendCommand
		
		/// <summary>
		/// Maps each of six letters to a four-character "&amp;S.." marker; AddScandicLetters
		/// applies the exact reverse mapping to received plain text.
		/// </summary>
		public string RemoveScandicLetters(string aMessage)
		{
			aMessage = aMessage.Replace ("ä", "&Sfa");
			aMessage = aMessage.Replace ("Ä", "&SfA");
			aMessage = aMessage.Replace ("ö", "&Sfo");
			aMessage = aMessage.Replace ("Ö", "&SfO");
			aMessage = aMessage.Replace ("å", "&Sso");
			aMessage = aMessage.Replace ("Å", "&SsO");
			return aMessage;
		}//end RemoveScandicLetters
		
		public string AddScandicLetters(string aMessage)
		{
			aMessage = aMessage.Replace ("&Sfa", "ä");
			aMessage = aMessage.Replace ("&SfA", "Ä");
			aMessage = aMessage.Replace ("&Sfo", "ö");
			aMessage = aMessage.Replace ("&SfO", "Ö");
			aMessage = aMessage.Replace ("&Sso", "å");
			aMessage = aMessage.Replace ("&SsO", "Å");
			return aMessage;
		}//end AddScandicLetters

		#region IExternalAppUtilMessagingInteface Members

		/// <summary>
		/// Left empty; messages reach ReceiveMessageEvent through the eventReceiveMessage
		/// subscription made in Init.
		/// </summary>
		virtual public void ReceiveMessage(byte[] bData, int length, int msgid, object classroom, object session)
		{
		} //end ReceiveMessage

		#endregion //IExternalAppUtilMessagingInteface Members

		// Restricts deserialization of received data to plain collection and value types.
		private sealed class CommandMessageBinder : SerializationBinder
		{
			/// <summary>
			/// Exact full type names that BindToType accepts; any type not named here, including
			/// nested or generic collections, is refused.
			/// </summary>
			private static readonly string[] allowedTypes = new string[] {
				"System.Collections.ArrayList",
				"System.Collections.Hashtable",
				"System.String",
				"System.Object[]",
				"System.Boolean",
				"System.Byte",
				"System.Char",
				"System.Int16",
				"System.Int32",
				"System.Int64",
				"System.UInt16",
				"System.UInt32",
				"System.UInt64",
				"System.Single",
				"System.Double",
				"System.Decimal",
				"System.DateTime"
			};

			/// <summary>
			/// Accepts a type only if its assembly name starts with "mscorlib" and its name is in
			/// allowedTypes, then resolves it from the core library. Anything else throws
			/// SerializationException, the exception type ReceiveMessageEvent catches to fall back
			/// to plain-text parsing.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (assemblyName != null && typeName != null &&
					assemblyName.StartsWith("mscorlib", StringComparison.Ordinal) &&
					Array.IndexOf(allowedTypes, typeName) >= 0)
				{
					Type type = typeof(object).Assembly.GetType(typeName);
					if (type != null)
					{
						return type;
					}
				}
				throw new SerializationException("Type not allowed: " + typeName);
			}
		} //end class CommandMessageBinder

		/// <summary>
		/// Holds the lock on this object for the whole message, and each exit path, both early
		/// returns and the catch, releases it explicitly.
		/// </summary>
		public void ReceiveMessageEvent(byte[] bData, int length, int msgid, object classroom, object session)
		{
			Monitor.Enter(this);
			try
			{
				WriteLog("ReceiveMessage: Starting to handle received data...");

				switch (msgid) {
					// Waits 100 ms, stores the objects and replies with
					// "SETTINGREQUEST=<session>"; the (string) cast throws, into the outer catch,
					// if the session object is not a string.
					case MSG_SETTINGREQUEST:
						// Snooze 100 ms before sending SETTINGREQUEST to TM, to allow completion of connection routines...
						System.Threading.Thread.Sleep(100);
						WriteLog("ReceiveMessage: Start command received. Saving classroom and session objects.");
						this.oClassroom = classroom;
						this.oSession = session;
						SendCommand("SETTINGREQUEST" + "=" + (string)session);
						Monitor.Exit(this);	
						return;
					case MSG_QUIT:
						WriteLog("ReceiveMessage: Stop command received. Shutting IE down.");
						IEQuitEventHandler?.Invoke();
						Monitor.Exit(this);	
						return;
				}
					
				// Every other message id is expected to carry a serialized payload or plain text.
				MemoryStream aStream = new MemoryStream(bData);
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Binder = new CommandMessageBinder();

				// Create our decoder object.
				Encoding decoder = Encoding.UTF8;
				String messageText = null;
				
				String command = "";
				String value = "";
				String strDataBuffer = "";
				ArrayList MessageArray = new ArrayList(); 
				CCommandList CmdList = new CCommandList();
					
				try
				{
							
					WriteLog("CMCOnDataReceived: start Deserialize.");		
					
					ArrayList msgs = null;
					Hashtable dictMsgs = null;

					// MSG_SENDINFO carries an ArrayList of command strings; MSG_INITINFO carries a
					// Hashtable whose entries become "key=value" strings, in the table's
					// enumeration order.
					if (msgid == MSG_SENDINFO) {
						msgs = (ArrayList)formatter.Deserialize(aStream);
					}
					else if (msgid == MSG_INITINFO) {
						msgs = new ArrayList();
						dictMsgs = (Hashtable)formatter.Deserialize(aStream);
						IDictionaryEnumerator enumerator = dictMsgs.GetEnumerator();
						while(enumerator.MoveNext())
						{
							msgs.Add(enumerator.Key+"="+enumerator.Value);
						}
					}
					CmdList = new CCommandList();
					CmdList.AddCommandList(msgs);
					MessageArray = CmdList.GetCommandList();
					WriteLog("CMCOnDataReceived: Received data is serialised.");
						
					if(CmdList != null)
					{
						MessageArray = CmdList.GetCommandList();
					}
				}
				catch (SerializationException)
				{
					// Plain-text fallback: decodes as UTF-8, restores the letters and splits on
					// the "_|_" separator. For "A=1_|_B=2", when i reaches the second '_' the
					// buffer "A=1_|_" loses its last three characters to give "A=1", and the
					// remainder "B=2" is added after the loop.
					messageText = decoder.GetString (bData);		
					messageText = AddScandicLetters(messageText);
					WriteLog("CMCOnDataReceived: Received data is not serialised. Message: " + messageText);
					if(messageText.Length > 0)
					{
						short i = 0;
						while(i < messageText.Length)
						{
							strDataBuffer = strDataBuffer + messageText.Substring(i, 1);
							// Starting at i = 2 keeps the look-back at i-2 inside the string.
							if(i>1)
							{
								if(messageText.Substring(i, 1).CompareTo("_")==0)
								{	
									if(messageText.Substring(i-1, 1).CompareTo("|")==0)
									{
										if(messageText.Substring(i-2, 1).CompareTo("_")==0)
										{
											MessageArray.Add(strDataBuffer.Substring(0, strDataBuffer.Length-3).Trim());
											strDataBuffer = "";
										}
									}
								}
							}
							i = (short)(i + 1);
						}
						if(strDataBuffer.Length>0)
						{
							MessageArray.Add(strDataBuffer.Trim());
						}
					}
				}
				
				// handle frame list, check if reveiced messages contains whole frameset and save it
				if(MessageArray.Count>0)
				{	
					// MessageArray includes commands and values (Command = Value)
					for(short i = 0; i < MessageArray.Count; i++)
					{
						command = ParseCMCCommand(MessageArray[i].ToString());
						value = ParseCMCValue(MessageArray[i].ToString());
						WriteLog("MessageArray command: " + command + "=" + value);
						// Stops navigation and loads frame 0 with reset true; the host then asks
						// for the remaining frames through RequestFrames. With no frames stored,
						// it requests a reload instead.
						if(command.CompareTo("LOADFRAMES") ==0)
						{
							WriteLog("frameList == NULL: " + (frameList == null));
							WriteLog("frameList.Count(): " + frameList.Count());
							WriteLog("StopNavigation(), frames to load:");

							StopNavigation?.Invoke();

							for(int j = 0; j < frameList.Count(); j++)
							{
								WriteLog("name " + frameList.GetFrameName(j) + " URL: " + frameList.GetFrameURL(j));
							}
							if(frameList.Count()>0)
							{
								WriteLog("framelist count > 0, GoToFrameEventHandler()");
								this.frameCounter = 0;
								GoToFrameEventHandler?.Invoke(frameList.GetFrameURL(0), frameList.GetFrameName(0), frameList.GetFramePostData(0), frameList.GetFrameHeader(0), true);
							}
							else
							{
								WriteLog("framelist count = 0, GoToFrameEventHandler() refreshing");
								this.settingsRefreshed = true;
								GoToFrameEventHandler?.Invoke("refresh", "", "", "", false);
							}
						}
						else if(command.CompareTo("REFRESH") ==0)
						{
							WriteLog("Refresh command, GoToFrameEventHandler(REFRESH_LOWER_STR, EMPTY_STR, EMPTY_STR, EMPTY_STR)");
							this.settingsRefreshed = true;
							GoToFrameEventHandler?.Invoke("refresh", "", "", "", false);
						} 
						else if(command.CompareTo("SETBLOCKPOPUP") == 0)
						{
							WriteLog("SETBLOCKPOPUP" + "=" + value);
							if(value.CompareTo("1") == 0)
							{
								this.blockPopUp = true;
							}
							else
							{
								this.blockPopUp = false;
							}
						}
						else if(command.CompareTo("SETBROWSINGMODE") == 0)
						{
							WriteLog("SETBROWSINGMODE" + "=" + value);
							if(value.CompareTo("0") == 0)
							{
								WriteLog("Set browsing mode to strict");
								this.browsingMode = 0;
								if(frameList.Count() <= 0)
								{
									this.settingsRefreshed = true;
								}
							}
							else if(value.CompareTo("1") == 0)
							{
								WriteLog("Set browsing mode to open");
								this.browsingMode = 1;
							}
							else if(value.CompareTo("-1") == 0)
							{
								WriteLog("Set browsing mode to -1, release browser");
								this.browsingMode = -1;
							}
						}
						else if(command.CompareTo("SETFOLLOWMODE") == 0)
						{
							if(value.CompareTo("0") == 0)
							{
								WriteLog("Set follow mode to false");
								this.followMode = 0;
							}
							else if(value.CompareTo("1") == 0)
							{
								WriteLog("Set follow mode to true");
								this.followMode = 1;
							}
						}
						else if(command.CompareTo("CREATEFRAME") == 0)
						{
							// Frame fields are separated by '|': URL|name|post data|header
							String frameURL = "";
							String frameName = "";
							String framePostData = "";
							String frameHeader = "";
							String part = "";
							int field = 0;
							WriteLog("CREATEFRAME_CMD: " + value);
							for(int j = 0; j < value.Length; j++)
							{
								if(value.Substring(j, 1).CompareTo("|") == 0)
								{
									switch(field)
									{
										case 0:
											frameURL = part;
											field = 1;
											break;
										case 1:
											frameName = part;
											field = 2;
											break;
										case 2:
											framePostData = part;
											field = 3;
											break;
										case 3:
											frameHeader = part;
											field = 4;
											break;
									}
									part = "";
								}
								else
								{
									part = part + value.Substring(j, 1);
								}
							}
							if(part.Length > 0)
							{
								frameHeader = part;
							}
							WriteLog("Addframe:" + frameURL + " " + frameName + " " + framePostData + " " + frameHeader);
							// AddFrame takes the name before the URL, the reverse of the wire
							// order.
							frameList.AddFrame(frameName, frameURL, framePostData, frameHeader);
						}
						else if(command.CompareTo("GOTOURL") == 0)
						{
							WriteLog("GotoURL command, GoToFrameEventHandler(URL, EMPTY_STR, EMPTY_STR, EMPTY_STR)");
							ChangeHomePage?.Invoke(value);
							GoToFrameEventHandler?.Invoke(value, "", "", "", true);
						}
						else if(command.CompareTo("UPDATELIST") == 0)
						{
							WriteLog("Update allow/block list");

							BlockAllowedUrlList = new ArrayList();
							String[] urlList = value.Split("||".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
							for (short j = 0; j < urlList.Length; j ++) {
								BlockAllowedUrlList.Add(urlList[j]);
							}

							for(short j = 0; j < BlockAllowedUrlList.Count; j++)
							{
								WriteLog("Block/Allowed list items: " + BlockAllowedUrlList[j].ToString());
							}
							this.settingsRefreshed = true;
							GoToFrameEventHandler?.Invoke("refresh", "", "", "", false);
						}
						else if(command.CompareTo("SETSHOWTOOLBAR") == 0)
						{
							if(value.CompareTo("1") == 0)
							{
								WriteLog("Set show Toolbar");
								SetToolBarEventHandler?.Invoke(1);
							}
							else
							{
								WriteLog("Set hide Toolbar");
								SetToolBarEventHandler?.Invoke(0);
							}
						} 
						else if(command.CompareTo("CLOSE") == 0)
						{
							WriteLog("Close browser");
							IEQuitEventHandler?.Invoke();
						} 
						else if(command.CompareTo("DENYBROWSING") == 0)
						{
							if(value.CompareTo("1") == 0)
							{
								WriteLog("Set deny browsing true");
								this.denyBrowsing = true;
								if(followMode == 0)
								{
									GoToFrameEventHandler?.Invoke( "about:blank", "", "", "", false);
								}
							}
							else
							{
								WriteLog("Set deny browsing false");
								if(this.denyBrowsing == true)
								{
									this.denyBrowsing = false;
									GoHomeEventHandler?.Invoke();
								}
							}
						} 
						else if(command.CompareTo("FORCEDENYBROWSING") == 0)
						{ // force denybrowsing without saving normal denybrowsing status.
							WriteLog("Force deny browsing");
							if(value.CompareTo("1") == 0)
							{
								this.denyBrowsing = true;
								this.followMode = 0;
								GoToFrameEventHandler?.Invoke( "about:blank", "", "", "", false);
								
							}
							else
							{
								this.denyBrowsing = false;
							}
						} 
						else if(command.CompareTo("CLEARFRAME") == 0)
						{
							StopNavigation?.Invoke();
							WriteLog("Clear framelist, StopNavigation()");

							//clear static frame
							frameList = new CFrameList();
						} 
						else if(command.CompareTo("BROWSETIMEOUT") == 0)
						{
							//parse the time value from value
							int timeout = int.Parse(value);
							BrowsingTimeout?.Invoke(timeout);
						}
						else if( this.BHOMode == BROWSER_MODE_ACTIVEXBROWSER && 
							command.CompareTo( CMCCommonDefs.CMC_BROWSER_PROP_BHOMODE ) == 0 && 
							value.CompareTo( CMCCommonDefs.CMC_BROWSER_VALUE_BHO_DISABLED ) == 0 )
						{
							//Close browser
							IEQuitEventHandler?.Invoke();
						}
					}
				}
				Monitor.Exit(this);	
			}
			catch(Exception exception)
			{
				WriteLog("CMCOnDataReceived Exception: " + exception.ToString());
				Monitor.Exit(this);	
			}
		} //end ReceiveMessageEvent

		/// <summary>
		/// Always returns 0 and ignores its arguments.
		/// </summary>
		public int CMCOnRemoteResponse(CMCClientAddress a_cmcFromAddress, int a_lErrorCode, string a_strErrorText)
		{
			return 0;
		}

		/// <summary>
		/// Returns the live list, which CLEARFRAME later replaces rather than empties.
		/// </summary>
		public CFrameList GetFrameList()
		{
			return frameList;
		}
		
		/// <summary>
		/// Builds a fixed page whose banner image comes from a resource inside Receiver.dll.
		/// </summary>
		public string GetDenyBrowsingPageContent(String aPath)
		{ // Infopage in strict web browsing mode, if denied.
			WriteLog("GetDenyBrowsingPageContent()");
			String html = "";
			
			html += "<html>";
			html += "<head><title>Web browsing is currently denied.</title></head>";
			html += "<body style=\"margin:0\">";	
			html += "<table border=0 cellspacing=0 cellpadding=0 width=\"100%\">";	
			html += "<tr><td height=\"55\" bgcolor=\"#66a1db\"><img src=\"res://Receiver.dll/GIF/108\" border=0></td></tr>";
			html += "</table>";
			html += "<br>";
			html += "<br>";
			html += "<br>";
			html += "<br>";
			html += "<br>";
			html += "<table border=0 cellspacing=0 cellpadding=2 width=\"100%\">";
			html += "<tr><td align=\"center\"><font face=\"Verdana\" size=3><b>Web browsing is currently denied.</b></font></td></tr>";
			html += "</table>";
			html += "</body>";
			html += "</html>";
			
			return html;
		} //end GetDenyBrowsingPageContent
		
		public string GetAllowedHtml(String aPath)
		{ // Infopage in strict web browsing mode, lists the allowed pages.
			WriteLog("GetAllowedHtml()");
			String html = "";
			
			int size = BlockAllowedUrlList.Count;
			WriteLog("GetAllowedHtml BlockAllowedUrlList count: " + size);

			html += "<html>";
			html += "<head><title>Allowed pages</title></head>";
			html += "<body style=\"margin:0\">";	
			html += "<table border=0 cellspacing=0 cellpadding=0 width=\"100%\">";	
			html += "<tr><td height=\"55\" bgcolor=\"#66a1db\"><img src=\"res://Receiver.dll/JPG/109\" border=0></td></tr>";
			html += "</table>";
			html += "<br>";

			if (BlockAllowedUrlList.Count > 0) {
				html += "<table border=0 cellspacing=0 cellpadding=2 width=\"100%\">";
				html += "<tr><td width=40%></td><td width=60%><font face=\"Verdana\" size=3><b>Allowed links</b></font></td></tr>";
				bool evenRow = false;
				for(int i = 0; i < BlockAllowedUrlList.Count; i++)
				{
					String strbgcolor;
					if(evenRow) {
						strbgcolor = "e5f0fa";
						evenRow = false;
					} else {
						strbgcolor = "fdf3d8";
						evenRow = true;
					}

					String aUrl = BlockAllowedUrlList[i].ToString();
					if (!aUrl.StartsWith("http")) {
						aUrl = "http://" + aUrl;
					} 
					String encodedUrl = System.Net.WebUtility.HtmlEncode(aUrl);
					html += "<tr><td width=30%></td><td width=60% bgcolor=\"#" + strbgcolor + "\"><font face=\"Verdana\" size=2><a href=\"" + encodedUrl + "\">" + encodedUrl + "</a></font></td><td width=10%></td></tr>";
				}
				html += "</table>";
			} else {
				html += "<br>"; 
				html += "<br>";
				html += "<br>";
				html += "<br>";
				html += "<table border=0 cellspacing=0 cellpadding=2 width=\"100%\">";
				html += "<tr><td width=40%></td><td width=60%><font face=\"Verdana\" size=3><b>No allowed links.</b></font></td></tr>";
				html += "</table>";
			}
			
			html += "</body>";
			html += "</html>";
			
			return html;
		} //end GetAllowedHtml
		
		public bool FindUrlFromList(string aURL)
		{
			Trace.WriteLine("FindUrlFromList(" + aURL + ")");
			
			if(aURL != null && aURL != "")
			{
				// An entry counts only where it starts in the URL's scheme or host, not in its path, query or fragment.
				int schemeEnd = aURL.IndexOf("://", StringComparison.Ordinal);
				int pathStart = aURL.IndexOfAny(new char[] {'/', '?', '#'}, schemeEnd < 0 ? 0 : schemeEnd + 3);
				for(int i = 0; i < BlockAllowedUrlList.Count; i++)
				{
					String tempUrl = BlockAllowedUrlList[i].ToString();
					Trace.WriteLine("FindUrlFromList: " + tempUrl + "==" + aURL);
					int found = aURL.IndexOf(tempUrl, StringComparison.Ordinal);
					if(found >= 0 && (pathStart < 0 || found < pathStart))
					{
						return true;
					}
				}
			}
			return false;
		}//end FindUrlFromList
		
		public int GetBrowsingMode()
		{
			return this.browsingMode;
		}//end GetBrowsingMode
		
		public int GetFollowMode()
		{
			return this.followMode;
		}//end GetFollowMode
		
		public bool GetPopUp()
		{
			WriteLog("GetPopUp() " + blockPopUp);
			return blockPopUp;
		}//get PopUp
		
		/// <summary>
		/// Sends the frame after frameCounter with reset false and advances the counter; past the
		/// last frame it does nothing. With three frames, the calls after LOADFRAMES load frames 1
		/// and 2, then stop. It always returns 0.
		/// </summary>
		public int	RequestFrames()
		{
			WriteLog("RequestFrames()");
			short newCounter = (short)(this.frameCounter + 1);
			if(newCounter < frameList.Count())
			{
				this.frameCounter = this.frameCounter + 1;
				WriteLog("RequestFrames() URL: " + frameList.GetFrameURL(newCounter) + " FrameName: " + frameList.GetFrameName(newCounter));
				GoToFrameEventHandler?.Invoke(frameList.GetFrameURL(newCounter), frameList.GetFrameName(newCounter), frameList.GetFramePostData(newCounter), frameList.GetFrameHeader(newCounter), false);
			}
			return 0;
		} //end RequestFrames
		
		public bool GetDenyBrowsing()
		{
			return this.denyBrowsing;
		}
		
		public int GetFrameCounter()
		{
			return this.frameCounter;
		}//GetFrameCounter
		
		/// <summary>
		/// Lets the host clear or set the flag after it has acted on a refresh.
		/// </summary>
		public void SetSettingsRefreshed(bool value)
		{
			this.settingsRefreshed = value;
		}//end SetSettingsRefreshed

		public bool GetSettingsRefreshed()
		{
			return this.settingsRefreshed;
		} //end GetSettingsRefreshed
	} //end class CReceiver
} //End Namespace Receiver
