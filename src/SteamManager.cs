using System;
using UnityEngine;
using Steamworks;

//-----------------------------------------------------------------------------
// Purpose: Initializes the Steamworks API, and installs debug output hook and performs other utility tasks.
//-----------------------------------------------------------------------------

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
	protected static bool s_EverInitialized = false;

	protected static SteamManager s_instance;
	/// <summary>
	/// Created on demand, so any read of Initialized before a SteamManager exists adds one to the
	/// scene.
	/// </summary>
	protected static SteamManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				return new GameObject("SteamManager").AddComponent<SteamManager>();
			}
			else
			{
				return s_instance;
			}
		}
	}

	protected bool m_bInitialized = false;
	public static bool Initialized
	{
		get
		{
			return Instance.m_bInitialized;
		}
	}

	protected SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
	protected static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
	{
		Debug.LogWarning(pchDebugText);
	}

	public enum ApplicationType
	{
		Demo,
		Playtest,
		Game
	}

	/// <summary>
	/// The app ID chosen below depends on applicationType. All three are 0 here.
	/// </summary>
	readonly uint AppIdGame = 0;
	readonly uint AppIdDemo = 0;
	readonly uint AppIdPlaytest = 0;
	public ApplicationType applicationType = ApplicationType.Game;

	protected virtual void Awake()
	{
		// Only one instance of SteamManager at a time!
		if (s_instance != null)
		{
			// The duplicate is destroyed before it can call SteamAPI.Init a second time.
			Destroy(gameObject);
			return;
		}
		s_instance = this;

		// Set only after a successful Init. A failed Init leaves it false, so a retry is allowed.
		if (s_EverInitialized)
		{
			// This is almost always an error.
			// The most common case where this happens is when SteamManager gets destroyed because of Application.Quit(),
			// and then some Steamworks code in some other OnDestroy gets called afterwards, creating a new SteamManager.
			// You should never call Steamworks functions in your OnDestroy, always save your game state beforehand.
			throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
		}

		DontDestroyOnLoad(gameObject);

		if (!Packsize.Test())
		{
			Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}

		if (!DllCheck.Test())
		{
			Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
		}

		try
		{
			// If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the 
			// Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
			
			uint appId = default;
			// Picks the app ID for the restart check. Each application type has its own ID.
			switch (applicationType)
			{
				case ApplicationType.Demo:
					appId = AppIdDemo;
					break;
				case ApplicationType.Playtest:
					appId = AppIdPlaytest;
					break;
				case ApplicationType.Game:
					appId = AppIdGame;
					break;
			}

			// When true, Steam relaunches the game itself, so this copy quits without
			// initializing.
			if (SteamAPI.RestartAppIfNecessary((AppId_t)appId))
			{
				Application.Quit();
				return;
			}
		}
		catch (System.DllNotFoundException e)
		{ // We catch this exception here, as it will be the first occurrence of it.
			Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

			Application.Quit();
			return;
		}

		// Initializes the Steamworks API.
		// If this returns false then this indicates one of the following conditions:
		// [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
		// [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline language="bash"]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline language="bash"]steam_appid.txt[/code-inline] file.
		// [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
		// [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
		// [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
		// Valve's documentation for this is located here:
		// https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
		m_bInitialized = SteamAPI.Init();

		if (!m_bInitialized)
		{
			Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
			return;
		}

		// Marks the session as initialized, so any later SteamManager throws in Awake.
		s_EverInitialized = true;
	}

	/// <summary>
	/// Takes the instance slot if it is empty, and installs the warning hook only once and only
	/// after a successful Init.
	/// </summary>
	protected virtual void OnEnable()
	{
		if (s_instance == null)
		{
			s_instance = this;
		}

		if (!m_bInitialized)
		{
			return;
		}

		if (m_SteamAPIWarningMessageHook == null)
		{
			// Set up our callback to recieve warning messages from Steam.
			// You must launch with "-debug_steamapi" in the launch args to recieve warnings.
			m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
		}
	}

	// OnApplicationQuit gets called too early to shutdown the SteamAPI.
	// Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
	// Thus it is not recommended to perform any Steamworks work in other OnDestroy functions as the order of execution can not be garenteed upon Shutdown. Prefer OnDisable().
	protected virtual void OnDestroy()
	{
		// A destroyed duplicate must not shut down the API for the live instance.
		if (s_instance != this)
		{
			return;
		}

		s_instance = null;

		if (!m_bInitialized)
		{
			return;
		}

		SteamAPI.Shutdown();
	}

	protected virtual void Update()
	{
		// Callbacks run once per frame, and only after a successful Init.
		if (!m_bInitialized)
		{
			return;
		}

		// Run Steam client callbacks
		SteamAPI.RunCallbacks();
	}
}
