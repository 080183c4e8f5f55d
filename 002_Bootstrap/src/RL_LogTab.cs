/*
 * Runs an editor panel that logs an account in against a remote web service, keeps the returned
 * licence flags in static fields mirrored to EditorPrefs, and can download a demo package with a
 * progress bar. CreatLogTab runs on every GUI event. Its Log In button validates the input and
 * calls SendToServer, which encrypts the credentials into a query URL and starts an asynchronous
 * request. GetResponseCallback parses the XML reply into four flags and sets m_eConnectStatus to
 * EndConnecting. On the next Layout event CreatLogTab sees that status and calls
 * HandleServerResponse, which shows dialogs, persists the flags and saves the encrypted
 * credentials. The status fields are the only handoff between the callbacks and the drawing code,
 * as are m_eDownloadStatus and m_fDownloadProgress between GetDownloadCallback and Update.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEditor;
using SolbeRixionTools;
using Bootstrap;

/// <summary>
/// Passed as AsyncState so GetDownloadCallback gets both the request and the file path chosen in
/// the save dialog.
/// </summary>
class DownloadRequest
{
	public HttpWebRequest request;
	public string strPath;
}

[Serializable]
class LogTab
{

	/// <summary>
	/// True until saved credentials have been loaded into the form once; logout sets it again so
	/// the next form draw reloads them.
	/// </summary>
	bool m_bAutoShowInfo;

	string m_sUserID;
	string m_sUserPW;

	/// <summary>
	/// One instance encrypts the request payload, encrypts the stored credentials and decrypts them
	/// again, always with the same key characters.
	/// </summary>
	SolbeRixionTools.SolbeRixRC4 m_kRC4 = new SolbeRixionTools.SolbeRixRC4();

	/// <summary>
	/// Shared by login and download, so Abort in CreatLogTab targets whichever request was created
	/// last.
	/// </summary>
	HttpWebRequest m_kRequest;
	/// <summary>
	/// None means idle. SendToServer sets Connecting, the callback or a failed start sets
	/// EndConnecting, and the 30-second check sets ConnectTimeout.
	/// </summary>
	ConnectStatus m_eConnectStatus;
	/// <summary>
	/// True only when the reply contained four of the expected elements; read by
	/// HandleServerResponse on the next Layout event.
	/// </summary>
	bool m_bRequestResult;

	DownloadStatus m_eDownloadStatus;
	/// <summary>
	/// Realtime seconds at request start; -1 means no request is being timed.
	/// </summary>
	float m_fStartConnecting;

	float m_fDownloadProgress;

	/// <summary>
	/// Static, so every instance shares them; each is mirrored in EditorPrefs under the same name
	/// without the m_b prefix.
	/// </summary>
	static bool m_bIsLogSuccess;
	static bool m_bStateRegister;
	static bool m_bStateExtension;
	static bool m_bStatePlugin;
	static bool m_bStateMachine;

	/// <summary>
	/// Set when the server can't be reached, so the free-version welcome isn't shown on top of the
	/// connection-failure dialog; logout clears it.
	/// </summary>
	bool m_bShowFreeUserInfo;

	public LogTab()
	{
		m_eConnectStatus = ConnectStatus.None;
		m_eDownloadStatus = DownloadStatus.None;
		m_bAutoShowInfo = true;
		m_sUserID = "";
		m_sUserPW = "";
		m_fStartConnecting = -1;
		m_fDownloadProgress = -1;
	}

	/// <summary>
	/// True for every status except None, including EndConnecting and ConnectTimeout before they
	/// are handled.
	/// </summary>
	public bool Connecting
	{
		get
		{
			return m_eConnectStatus == ConnectStatus.None ? false : true;
		}
	}

	/// <summary>
	/// Clears only the persisted prefs; the static fields keep their values until they are
	/// overwritten.
	/// </summary>
	void FalseAllResister()
	{
		EditorPrefs.SetBool("StateRegister", false);
		EditorPrefs.SetBool("StateExtension", false);
		EditorPrefs.SetBool("StatePlugin", false);
		EditorPrefs.SetBool("StateMachine", false);
		EditorPrefs.SetBool("IsLogSuccess", false);
	}

	// send to server
	void SendToServer()
	{
		// Reset first so that a request that fails to start is reported as a failure.
		m_bRequestResult = false;
		char[] keyChar = "<rc4-key>".ToCharArray();

		// Each field is escaped on its own, and the whole joined string is then encrypted and
		// escaped again as the single query parameter.
		string strTempXML = "email=" + WWW.EscapeURL(m_sUserID)
						  + "&password=" + WWW.EscapeURL(m_sUserPW)
						  + "&machinekey=" + WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier)
						  + "&computer=" + WWW.EscapeURL(SystemInfo.deviceName)
						  + "&sn=" + WWW.EscapeURL("<plugin-serial>");

		String strTemp = strTempXML;
		char[] ciphertext = m_kRC4.Encrypt(strTemp.ToCharArray(), keyChar);
		string _cipherText = new string(ciphertext);
		string URLPath = "http://www.vendor.example/ProductService/UnityPluginEntry.asmx/RLAuthentication?strAuthInfoEncode=" + WWW.EscapeURL(_cipherText);

		// Removes one trailing escaped null character, if present, from the end of the URL.
		string last3 = URLPath.Substring(URLPath.Length - 3, 3);
		if (last3 == "%00")
			URLPath = URLPath.Substring(0, URLPath.Length - 3);


		m_eConnectStatus = ConnectStatus.Connecting;
		// Starts the clock that CreatLogTab checks to abort the request after 30 seconds.
		m_fStartConnecting = Time.realtimeSinceStartup;

		// Avoid a WebException happen which cause exit Editor.
		try
		{
			m_kRequest = (HttpWebRequest)WebRequest.Create(URLPath);
			// The request travels as AsyncState so the callback can end it without reading the
			// shared field.
			var result = m_kRequest.BeginGetResponse(new AsyncCallback(GetResponseCallback), m_kRequest);
		}
		catch (WebException error)
		{
			Debug.Log("Source :" + error.Source + " Message :" + error.Message);
			// With m_bRequestResult still false, the next Layout event treats this as an
			// unreachable server.
			m_eConnectStatus = ConnectStatus.EndConnecting;
		}
		catch (Exception e)
		{
			Debug.Log("Source :" + e.Source + " Message :" + e.Message);
			m_eConnectStatus = ConnectStatus.EndConnecting;
		}

	}

	/// <summary>
	/// Ends the request, reads the whole body, then scans it for the four licence elements, setting
	/// the static flags as it finds them.
	/// </summary>
	void GetResponseCallback(IAsyncResult kResult)
	{
		var request = (HttpWebRequest)kResult.AsyncState;

		string strTemp = null;
		// Avoid a WebException happen which cause exit Editor.
		try
		{
			using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(kResult))
			using (StreamReader sr = new StreamReader(response.GetResponseStream()))
			{
				strTemp = sr.ReadToEnd();
			}
		}
		catch (WebException error)
		{
			Debug.Log("Source :" + error.Source + " Message :" + error.Message);
			// RequestCanceled comes from Abort. A user cancel returns the panel to idle with no
			// dialog, while a timeout abort (status ConnectTimeout) falls through and is reported
			// as a failure.
			if (error.Status == WebExceptionStatus.RequestCanceled)
			{
				if (m_eConnectStatus != ConnectStatus.ConnectTimeout)
				{
					m_eConnectStatus = ConnectStatus.None;
					m_fStartConnecting = -1;
					return;
				}
			}
		}
		catch (IOException)
		{
			// The connection lost while the answer is read ends as a request that failed
		}

		// Counts element occurrences rather than distinct names; any total other than 4 makes the
		// login result false.
		int iNumberOfSet = 0;

		if (strTemp != null)
		{
			try
			{
				using (XmlReader reader = XmlReader.Create(new StringReader(strTemp)))
				{
					while (reader.Read())
					{
						switch (reader.NodeType)
						{
							case XmlNodeType.Element:
								switch (reader.Name)
								{
									case "LoginStatus":
										// Read moves onto the element's text node, whose value is
										// parsed as a number. A non-numeric or empty value throws
										// and ends parsing in the catch below.
										reader.Read(); m_bStateRegister = ConvertStringNumToBool(reader.Value); iNumberOfSet++;
										break;
									case "PurchaseInteractive":
										reader.Read(); m_bStateExtension = ConvertStringNumToBool(reader.Value); iNumberOfSet++;
										break;
									case "PurchaseUnityPlugin":
										reader.Read(); m_bStatePlugin = ConvertStringNumToBool(reader.Value); iNumberOfSet++;
										break;
									case "MachinekeyCheck":
										reader.Read(); m_bStateMachine = ConvertStringNumToBool(reader.Value); iNumberOfSet++;
										break;
								}
								break;
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.Log("Source :" + e.Source + " Message :" + e.Message);
			}
		}

		// For example, a reply with only LoginStatus and MachinekeyCheck gives 2, so the result is
		// false.
		m_bRequestResult = (iNumberOfSet == 4);
		m_eConnectStatus = ConnectStatus.EndConnecting;
	}

	/// <summary>
	/// Turns the flags into a login decision. No reply logs the user in as free; registered means
	/// logged in; a purchased plugin whose machine check failed undoes that. On failure it clears
	/// the prefs and explains why, and on success it stores the encrypted credentials.
	/// </summary>
	void HandleServerResponse(bool bResult)
	{

		if (!bResult)
		{
			FalseAllResister();
			// When the selected build target group is WebPlayer, the dialog adds instructions for
			// setting the host URL.
			if (EditorUserBuildSettings.selectedBuildTargetGroup == BuildTargetGroup.WebPlayer)
			{
				EditorUtility.DisplayDialog("CrazyTalk", "Unable to connect to the Selladex server. You will login as a free version user.\n\nDue to the security policy in the Web Player platform mode, the CrazyTalk Unity Plug-in fails to connect to the Selladex Server. Please set the Host URL to \"http://www.vendor.example\" through Edit > Project Settings > Editor panel.", "OK");
			}
			else
			{
				bool bAlert = EditorUtility.DisplayDialog("CrazyTalk", "Unable to connect to the Selladex server. You will login as a free version user.", "OK");
			}
			// An unreachable server still counts as a successful login; m_bShowFreeUserInfo then
			// suppresses the later free-version welcome.
			m_bIsLogSuccess = true;
			m_bShowFreeUserInfo = true;
			EditorPrefs.SetBool("IsLogSuccess", m_bIsLogSuccess);
		}
		else
		{
			EditorPrefs.SetBool("StateRegister", m_bStateRegister);
			EditorPrefs.SetBool("StateExtension", m_bStateExtension);
			EditorPrefs.SetBool("StatePlugin", m_bStatePlugin);
			EditorPrefs.SetBool("StateMachine", m_bStateMachine);
		}

		// Example: Register=1, Plugin=1, Machine=0 with a good reply sets success here, then
		// clears it below, which leads to the seat-limit dialog.
		if (m_bStateRegister)
		{
			m_bIsLogSuccess = true;
			EditorPrefs.SetBool("IsLogSuccess", m_bIsLogSuccess);
		}
		if (m_bStatePlugin)
		{
			if (!m_bStateMachine)
			{
				if (bResult)
				{
					m_bIsLogSuccess = false;
					EditorPrefs.SetBool("IsLogSuccess", m_bIsLogSuccess);
				}
			}
		}
		else
		{
			// Registered users without the plugin purchase get this welcome, unless the
			// connection-failure dialog was already shown.
			if (m_bIsLogSuccess && !m_bShowFreeUserInfo)
			{
				bool bAlert = EditorUtility.DisplayDialog("CrazyTalk", "Welcome, You are using free version of CrazyTalk Unity Plug-in", "OK");
			}
		}

		if (!m_bIsLogSuccess)
		{
			FalseAllResister();

			if (!m_bStateRegister)
			{
				bool bAlert = EditorUtility.DisplayDialog("CrazyTalk", "Couldn't sign in.  Your user ID or password are incorrect. Please try again.", "OK");
			}
			else if (!m_bStateMachine)
			{
				if (m_bStatePlugin)
				{
					// Button order differs by platform and DisplayDialogComplex returns the index
					// of the button pressed, so Purchase is 0 on Windows and 2 elsewhere, and
					// Deactivate is 1 on Windows and 0 elsewhere.
					if (Application.platform == RuntimePlatform.WindowsEditor)
					{
						int code = EditorUtility.DisplayDialogComplex("CrazyTalk", "This license is exceeded the installed number of purchased seats.\n\nYou may purchase additional license seats, or uninstall/deactivate from installed computers.", "Purchase", "Deactivate", "Close");
						if (code == 0)
						{
							Application.OpenURL("http://www.vendor.example/linkcount/linkcount.aspx?lid=cu1en03");
						}
						else if (code == 1)
						{
							Application.OpenURL("http://www.vendor.example/linkcount/linkcount.aspx?lid=cu1en04");
						}
					}
					else
					{
						int code = EditorUtility.DisplayDialogComplex("CrazyTalk", "This license is exceeded the installed number of purchased seats.\n\nYou may purchase additional license seats, or uninstall/deactivate from installed computers.", "Deactivate", "Close", "Purchase");
						if (code == 0)
						{
							Application.OpenURL("http://www.vendor.example/linkcount/linkcount.aspx?lid=cu1en04");
						}
						else if (code == 2)
						{
							Application.OpenURL("http://www.vendor.example/linkcount/linkcount.aspx?lid=cu1en03");
						}
					}
				}
			}
		}
		else
		{
			// Stored encrypted through WriteInfo; CreatLogTab decrypts them with GetStringFromRC4
			// the next time the login form loads.
			string strHead = "<rc4-key>";
			char[] keyChar = strHead.ToCharArray();
			string userID = new string(m_kRC4.Encrypt(m_sUserID.ToCharArray(), keyChar));
			string userPW = new string(m_kRC4.Encrypt(m_sUserPW.ToCharArray(), keyChar));
			bool bSave = CUnityGUIFunction.WriteInfo(userID, userPW);
		}
	}

	/// <summary>
	/// Draws either the login form or the logged-in info page, depending on m_bIsLogSuccess, and
	/// must be called for every GUI event.
	/// </summary>
	public void CreatLogTab(Rect kRect)
	{
		// treat EndConnecting
		if (Event.current.type == EventType.Layout)
		{
			if (m_eConnectStatus == ConnectStatus.EndConnecting)
			{
				HandleServerResponse(m_bRequestResult);
				m_eConnectStatus = ConnectStatus.None;
				m_fStartConnecting = -1;
			}
		}

		// An empty label reserves at least 400x400 in the layout for the absolutely placed areas
		// below.
		EditorGUILayout.LabelField("",
			GUILayout.MinWidth(400),
			GUILayout.MinHeight(400));

		// When every flag is false, the flags are reloaded from EditorPrefs, but only after the
		// editor has been running for more than 6 seconds; before then the login form shows.
		if (!m_bStateRegister && !m_bStateExtension && !m_bStatePlugin && !m_bStateMachine && !m_bIsLogSuccess)
		{
			if (EditorApplication.timeSinceStartup > 6d)
			{
				if (EditorPrefs.HasKey("StateRegister"))
				{
					m_bStateRegister = EditorPrefs.GetBool("StateRegister");
				}

				if (EditorPrefs.HasKey("StateExtension"))
				{
					m_bStateExtension = EditorPrefs.GetBool("StateExtension");
				}

				if (EditorPrefs.HasKey("StatePlugin"))
				{
					m_bStatePlugin = EditorPrefs.GetBool("StatePlugin");
				}

				if (EditorPrefs.HasKey("StateMachine"))
				{
					m_bStateMachine = EditorPrefs.GetBool("StateMachine");
				}

				if (EditorPrefs.HasKey("IsLogSuccess"))
				{
					m_bIsLogSuccess = EditorPrefs.GetBool("IsLogSuccess");
				}
			}
		}

		if (!m_bIsLogSuccess)
		{
			// Runs once per login form: missing or null saved values leave the fields as they are,
			// and a value that fails to decrypt gives "".
			if (m_bAutoShowInfo)
			{
				string[] arryInfo = CUnityGUIFunction.GetAccountInfo();
				string strHead = "<rc4-key>";
				char[] keyChar = strHead.ToCharArray();
				if (arryInfo != null)
				{
					if ((arryInfo[0] != null) && (arryInfo[1] != null))
					{
						m_sUserID = GetStringFromRC4(m_kRC4, arryInfo[0].ToCharArray(), keyChar);
						m_sUserPW = GetStringFromRC4(m_kRC4, arryInfo[1].ToCharArray(), keyChar);
					}
				}
				m_bAutoShowInfo = false;
			}

			int width = 150;
			// The window width is clamped to at least 400 before the 150-wide area is centred:
			// width 300 gives x=125, width 600 gives x=225.
			float adjustWidth = kRect.width < 400 ? 400 : kRect.width;
			GUILayout.BeginArea(new Rect((adjustWidth - 150) / 2, 0, width, 180));

			EditorGUILayout.LabelField("Selladex User ID:");
			m_sUserID = EditorGUILayout.TextField("", m_sUserID);
			GUILayout.Space(10);

			EditorGUILayout.LabelField("Password:");
			m_sUserPW = EditorGUILayout.PasswordField("", m_sUserPW);

			GUILayout.Space(20);

			string strButtonText = "Log In";
			if (m_eConnectStatus != ConnectStatus.None)
			{
				strButtonText = "Connecting";
				// Cycles through 0 to 3 dots twice a second: at 5.7 seconds, (int)11.4 % 4 gives 3
				// dots.
				int dotCount = (int)(Time.realtimeSinceStartup * 2) % 4;
				for (int i = 0; i < dotCount; i++)
				{
					strButtonText += ".";
				}
			}

			if (GUILayout.Button(strButtonText, GUILayout.Height(30)))
			{
				// While idle, a click validates the input and logs in. While busy, the same button
				// cancels: Abort makes the callback see RequestCanceled and return to None.
				if (m_eConnectStatus == ConnectStatus.None)
				{
					// Both ends of the local part must be letters or digits, each domain label
					// ends in a letter or digit followed by a dot, and the last label has 2 to 9
					// letters.
					string strEmailPatteran = "^([0-9a-zA-Z]([-.\\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]\\.)+[a-zA-Z]{2,9})$";

					if (m_sUserID.Length == 0)
					{
						bool bAlert = EditorUtility.DisplayDialog("CrazyTalk", "User ID can't be empty", "OK");
					}
					else if (m_sUserPW.Length == 0)
					{
						bool bAlert = EditorUtility.DisplayDialog("CrazyTalk", "Password can't be empty", "OK");
					}
					else if ((m_sUserID.Length != 0) && (m_sUserPW.Length != 0))
					{
						if (Regex.IsMatch(m_sUserID, strEmailPatteran))
						{
							SendToServer();
						}
						else
						{
							bool bAlert = EditorUtility.DisplayDialog("CrazyTalk", "Invalid E-Mail Format", "OK");
						}
					}
				}
				else
				{
					if (m_kRequest != null)
					{
						m_kRequest.Abort();
					}
				}
			}

			GUILayout.Space(10);

			if (GUILayout.Button("Register", GUILayout.Height(30)))
			{
				Application.OpenURL("http://www.vendor.example/linkcount/linkcount.aspx?lid=cu1en02");
			}

			GUILayout.EndArea();



			GUIStyle kStyle = new GUIStyle("label");
			kStyle.alignment = TextAnchor.MiddleCenter;
			GUILayout.BeginArea(new Rect(0, 185, adjustWidth, 400));

			GUILayout.Label("(Login once to access CrazyTalk Unity Plug-in and stay logged in.)", kStyle, GUILayout.MinWidth(400));

			GUILayout.Space(30);

			GUILayout.BeginHorizontal();
			kStyle = new GUIStyle("textField");

			GUILayout.Space(25);

			kStyle.wordWrap = true;
			kStyle.richText = true;
			kStyle.padding = new RectOffset(15, 15, 15, 15);
			GUILayout.Label("<b>About CrazyTalk Unity Plug in:</b>\n\nCrazyTalk is a real-time facial animation plug-in for Unity that enables developers to directly import and interact with avatars, lip-sync and facial animation created with CrazyTalk into Unity scenes.\n\nCrazyTalk can animate any photo, artwork or illustrations as talking avatars inside Unity games.\n\nAdd scripts and trigger real-time talking characters to engage players in any game or interactive Unity project.\n\nLogin with your Selladex user ID and password to import your own CrazyTalk characters.", kStyle, GUILayout.MinWidth(350));
			GUILayout.Space(25);
			GUILayout.EndHorizontal();
			GUILayout.EndArea();

			// This check runs only while the login form is drawn. ConnectTimeout is set before
			// Abort so the callback reports a failure instead of silently resetting.
			if (m_eConnectStatus == ConnectStatus.Connecting && m_fStartConnecting > 0f)
			{
				if (Time.realtimeSinceStartup - m_fStartConnecting > 30f)
				{
					m_eConnectStatus = ConnectStatus.ConnectTimeout;
					m_kRequest.Abort();
				}
			}
		}
		else
		{
			GUIStyle kInfoStyle = new GUIStyle("label");
			kInfoStyle.richText = true;
			kInfoStyle.wordWrap = true;

			// Content width is the window width minus 50, but never below 350.
			int width = (int)(kRect.width - 50 < 350 ? 350 : kRect.width - 50);

			GUIStyle kStyle = new GUIStyle("textField");
			kStyle.wordWrap = true;
			kStyle.fontStyle = FontStyle.Normal;
			kStyle.richText = true;
			kStyle.padding = new RectOffset(15, 15, 15, 15);

			GUILayout.BeginArea(new Rect(25, 15, width, 400));
			GUILayout.Label("Hello, Welcome to CrazyTalk Unity Plug-in. \nHere are some helpful tips to learn more about getting started with CrazyTalk for Unity.", kStyle, GUILayout.MinWidth(350));

			GUILayout.Space(15);
			GUILayout.BeginHorizontal();
			GUILayout.Space((width - 200) / 2);
			bool bLogout = GUILayout.Button("Log Out", GUILayout.Width(200), GUILayout.Height(30));

			// Logout clears the login flag and the prefs and re-arms the credential reload; the
			// other static flags keep their values.
			if (bLogout)
			{
				m_bIsLogSuccess = false;
				FalseAllResister();
				m_bAutoShowInfo = true;
				m_bShowFreeUserInfo = false;
			}
			GUILayout.EndHorizontal();

			GUILayout.Space(30);
			GUILayout.Box("", GUILayout.Height(2), GUILayout.Width(width));
			GUILayout.Space(10);

			GUILayout.Label("<b>Note:</b>", kInfoStyle);
			GUILayout.Space(5);

			GUILayout.BeginHorizontal();
			GUILayout.Label(CTPluginResource.GetResourceTexture("dat"), GUILayout.Width(10));
			GUILayout.Label("This plug-in includes 3 demo actors, 3 demo idles, 6 demo scripts and 1 demo project.", kInfoStyle, GUILayout.MinWidth(340));
			GUILayout.EndHorizontal();
			GUILayout.Space(5);
			// Free and paid users get different text and link buttons, chosen by the
			// plugin-purchase flag.
			if (!m_bStatePlugin)
			{
				GUILayout.BeginHorizontal();
				GUILayout.Label(CTPluginResource.GetResourceTexture("dat"), GUILayout.Width(10));
				GUILayout.Label("Upgrade to  the paid version to be able to design your own content and publish to iOS or Android  device.", kInfoStyle, GUILayout.MinWidth(340));
				GUILayout.EndHorizontal();

				GUILayout.Space(15);
				GUILayout.BeginHorizontal();
				// Integer offset for the button row: width 450 gives 50, and width 350 gives 0.
				GUILayout.Space((width - 350) / 2);
				if (GUILayout.Button(CTPluginResource.GetResourceTexture("play"), GUILayout.Width(83), GUILayout.Height(75)))
				{
					Application.OpenURL("http://www.vendor.example/linkcount/linkcount.aspx?lid=cu1en05");
				}
				GUILayout.Space(2);
				if (GUILayout.Button(CTPluginResource.GetResourceTexture("help"), GUILayout.Width(83), GUILayout.Height(75)))
				{
					Application.OpenURL("http://www.vendor.example/linkcount/linkcount.aspx?lid=cu1en07");
				}
				GUILayout.Space(2);
				bool bBuy = GUILayout.Button(CTPluginResource.GetResourceTexture("buy"), GUILayout.Width(83), GUILayout.Height(75));

				if (bBuy)
				{
					Application.OpenURL("http://www.vendor.example/linkcount/linkcount.aspx?lid=cu1en06");
				}
				GUILayout.Space(2);
				GUILayout.EndHorizontal();
				kInfoStyle.alignment = TextAnchor.MiddleCenter;
				GUILayout.BeginHorizontal();
				GUILayout.Space((width - 350) / 2);
				GUILayout.Label("Video Tutorials", kInfoStyle, GUILayout.Width(83));
				GUILayout.Space(2);
				GUILayout.Label("Online Help", kInfoStyle, GUILayout.Width(83));
				GUILayout.Space(2);
				GUILayout.Label("Get Full Version", kInfoStyle, GUILayout.Width(83));
				GUILayout.Space(2);
				GUILayout.EndHorizontal();
			}
			else
			{
				GUILayout.BeginHorizontal();
				GUILayout.Label(CTPluginResource.GetResourceTexture("dat"), GUILayout.Width(10));
				GUILayout.Label("This paid version allows you to design your own content and publish to iOS  or Android  device.", kInfoStyle, GUILayout.MinWidth(340));
				GUILayout.EndHorizontal();

				GUILayout.Space(15);
				GUILayout.BeginHorizontal();
				GUILayout.Space((width - 350) / 2);
				if (GUILayout.Button(CTPluginResource.GetResourceTexture("play"), GUILayout.Width(110), GUILayout.Height(75)))
				{
					Application.OpenURL("http://www.vendor.example/linkcount/linkcount.aspx?lid=cu1en05");
				}
				GUILayout.Space(5);
				if (GUILayout.Button(CTPluginResource.GetResourceTexture("help"), GUILayout.Width(110), GUILayout.Height(75)))
				{
					Application.OpenURL("http://www.vendor.example/linkcount/linkcount.aspx?lid=cu1en07");
				}
				GUILayout.Space(5);
				GUILayout.EndHorizontal();

				kInfoStyle.alignment = TextAnchor.MiddleCenter;
				GUILayout.BeginHorizontal();
				GUILayout.Space((width - 360) / 2);
				GUILayout.Label("Video Tutorials", kInfoStyle, GUILayout.Width(110));
				GUILayout.Space(5);
				GUILayout.Label("Online Help", kInfoStyle, GUILayout.Width(110));
				GUILayout.Space(5);
				GUILayout.EndHorizontal();
			}
			GUILayout.EndArea();
		}
	}

	/// <summary>
	/// Meant to be called from the editor loop. It shows the bar while Downloading and clears it
	/// once after EndDownload.
	/// </summary>
	public void Update()
	{
		if (m_eDownloadStatus == DownloadStatus.Downloading)
		{
			EditorUtility.DisplayProgressBar("CrazyTalk Avatar", "Downloading demo package...", m_fDownloadProgress);
		}
		else if (m_eDownloadStatus == DownloadStatus.EndDownload)
		{
			EditorUtility.ClearProgressBar();
			m_eDownloadStatus = DownloadStatus.None;
		}
	}

	private void DownloadDemoSet()
	{
		string strPath = EditorUtility.SaveFilePanel("Save demo package",
													"",
													"DemoSet",
													"unitypackage");
		// Cancelling the save dialog gives an empty path, and no request is made.
		if (strPath.Length == 0)
			return;

		string URLPath = "http://content.vendor.example/ctunityplugin/1.2/DemoSet.unitypackage";

		// Avoid a WebException happen which cause exit Editor.
		try
		{
			m_kRequest = (HttpWebRequest)WebRequest.Create(URLPath);
			DownloadRequest pRequest = new DownloadRequest();
			pRequest.request = m_kRequest;
			pRequest.strPath = strPath;
			// Status and progress are set before the request starts, so Update shows the bar at
			// once.
			m_eDownloadStatus = DownloadStatus.Downloading;
			m_fDownloadProgress = 0;
			m_kRequest.BeginGetResponse(new AsyncCallback(GetDownloadCallback), pRequest);
		}
		catch (WebException error)
		{
			m_eDownloadStatus = DownloadStatus.EndDownload;
			Debug.Log("Source :" + error.Source + " Message :" + error.Message);
		}
		catch (Exception e)
		{
			m_eDownloadStatus = DownloadStatus.EndDownload;
			Debug.Log("Source :" + e.Source + " Message :" + e.Message);
		}
	}

	/// <summary>
	/// Streams the response to the chosen file in 8 KB chunks, updating the progress fraction after
	/// each chunk, then reveals the file.
	/// </summary>
	private void GetDownloadCallback(IAsyncResult kAsyncResult)
	{
		// Avoid a WebException happen which cause exit Editor.
		try
		{
			DownloadRequest pDownloadRequest = (DownloadRequest)kAsyncResult.AsyncState;
			HttpWebRequest request = pDownloadRequest.request;

			using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(kAsyncResult))
			using (Stream s = response.GetResponseStream())
			using (FileStream of = new FileStream(pDownloadRequest.strPath, FileMode.Create, FileAccess.Write))
			{
				byte[] buffer = new byte[0x2000];
				int iBytesSize = 0;
				int iTotalBytes = 0;
				while ((iBytesSize = s.Read(buffer, 0, buffer.Length)) > 0)
				{
					of.Write(buffer, 0, iBytesSize);
					iTotalBytes += iBytesSize;
					// Fraction of the announced length received so far: 16384 of 65536 bytes gives
					// 0.25.
					m_fDownloadProgress = (float)iTotalBytes / response.ContentLength;
				}
			}

			// Set after the using blocks have closed the file, so the bar clears only once the
			// file is complete.
			m_eDownloadStatus = DownloadStatus.EndDownload;

			OpenInFileBrowser(pDownloadRequest.strPath);

		}
		catch (WebException error)
		{
			Debug.Log("Source :" + error.Source + " Message :" + error.Message);
			m_eDownloadStatus = DownloadStatus.EndDownload;
		}
		catch (IOException)
		{
			m_eDownloadStatus = DownloadStatus.EndDownload;
		}
	}

	/// <summary>
	/// Uses the open command: with -R it reveals a file in Finder, without it a folder is opened;
	/// the path is wrapped in quotes.
	/// </summary>
	public static void OpenInMacFileBrowser(string path)
	{
		bool openInsidesOfFolder = false;

		// try mac
		string macPath = path.Replace("\\", "/"); // mac finder doesn't like backward slashes

		if (System.IO.Directory.Exists(macPath)) // if path requested is a folder, automatically open insides of that folder
		{
			openInsidesOfFolder = true;
		}

		if (!macPath.StartsWith("\""))
		{
			macPath = "\"" + macPath;
		}
		if (!macPath.EndsWith("\""))
		{
			macPath = macPath + "\"";
		}
		string arguments = (openInsidesOfFolder ? "" : "-R ") + macPath;

		try
		{
			System.Diagnostics.Process.Start("open", arguments);
		}
		catch (System.ComponentModel.Win32Exception e)
		{
			// tried to open win explorer in mac
			e.HelpLink = "";
		}
	}

	/// <summary>
	/// Explorer's /select, option highlights a file, and /root, opens a folder.
	/// </summary>
	public static void OpenInWinFileBrowser(string path)
	{
		bool openInsidesOfFolder = false;

		// try windows
		string winPath = path.Replace("/", "\\"); // windows explorer doesn't like forward slashes

		if (System.IO.Directory.Exists(winPath)) // if path requested is a folder, automatically open insides of that folder
		{
			openInsidesOfFolder = true;
		}

		try
		{
			System.Diagnostics.Process.Start("explorer.exe", (openInsidesOfFolder ? "/root," : "/select,") + winPath);
		}
		catch (System.ComponentModel.Win32Exception e)
		{
			// tried to open mac finder in windows
			// just catch the error, so Unity doesn't give an error message
			e.HelpLink = "";
		}
	}

	/// <summary>
	///Opens the in file browser.
	/// </summary>
	/// <param name="path">The file or folder path to browse to.</param>
	public static void OpenInFileBrowser(string path)
	{
		// Both launchers are tried; the one missing on the current platform throws a
		// Win32Exception, which the callee swallows.
		OpenInWinFileBrowser(path);
		OpenInMacFileBrowser(path);
	}

	/// <summary>
	/// Returns a copy without the last character. The string must be non-empty, which
	/// GetStringFromRC4 checks before calling.
	/// </summary>
	char[] StringWithoutend(string kString)
	{
		char[] splitTemp = kString.ToCharArray();
		char[] temp = new char[splitTemp.Length - 1];
		for (int i = 0; i < splitTemp.Length - 1; ++i)
		{
			temp[i] = splitTemp[i];
		}

		return temp;
	}

	/// <summary>
	/// Decrypts a stored upper-case hex value; a trailing '\0' left by Encrypt is dropped first.
	/// Returns "" when the value cannot be decrypted.
	/// </summary>
	string GetStringFromRC4(SolbeRixRC4 kRC4, char[] aCipherHex, char[] aKey)
	{
		if (aCipherHex.Length > 0 && aCipherHex[aCipherHex.Length - 1] == '\0')
			aCipherHex = StringWithoutend(new string(aCipherHex));
		try
		{
			return kRC4.DecryptToString(aCipherHex, aKey);
		}
		catch (Exception)
		{
			return "";
		}
	}

	bool ConvertStringNumToBool(string sStr)
	{
		// "0" gives false, "1" or "2" gives true, and a negative number gives false. Non-numeric
		// text throws FormatException, which is caught by the XML parse in GetResponseCallback.
		int num = Convert.ToInt32(sStr);
		if (num >= 1)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Reads the persisted pref, not the static field, so it reflects what HandleServerResponse or
	/// logout last wrote.
	/// </summary>
	public bool GetIsLogSuccess
	{
		get
		{
			return UnityEditor.EditorPrefs.GetBool("IsLogSuccess");
		}
	}

	public bool GetStateRegister
	{
		get
		{
			return m_bStateRegister;
		}
	}

	public bool GetStateExtension
	{
		get
		{
			return m_bStateExtension;
		}
	}

	public bool GetStatePlugin
	{
		get
		{
			return m_bStatePlugin;
		}
	}

	public bool GetStateMachine
	{
		get
		{
			return m_bStateMachine;
		}
	}
	/// <summary>
	/// Persisted value, which can differ from m_bStatePlugin after a logout or failed login clears
	/// the prefs.
	/// </summary>
	public bool GetStatePluginInReg
	{
		get
		{
			return EditorPrefs.GetBool("StatePlugin");
		}
	}
}
