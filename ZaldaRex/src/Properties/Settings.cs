/*
 * Loads machine-wide options from one registry key into read-only properties, falling back to
 * built-in defaults for each missing or unreadable value, and exposes user-scoped settings
 * persisted through ApplicationSettingsBase. The same instance derives the language, region and OS
 * version strings that GetSearchUrl, GetRedirectURL and GetUpgradeCheckURL format into web
 * addresses. Stored user name and password bytes are protected with Windows DPAPI for the current
 * user, and a Rijndael key derived from the SHA-1 hash of the entry assembly reads values not in
 * that format. All of this runs in the constructor, so the first touch of Default triggers the
 * registry reads.
 */
using System;
using System.Configuration;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Globalization;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace ZaldaRex.Properties
{
    /// <summary>
    /// Wraps a Rijndael provider with PKCS7 padding for string round trips; callers set Key and IV
    /// first, since the provider otherwise keeps the random ones it creates.
    /// </summary>
    class Rijndaelbox
    {
        private Rijndael _Provider;

        public Rijndaelbox()
        {
            _Provider = new RijndaelManaged();
            _Provider.Padding = PaddingMode.PKCS7;
        }

        public byte[] Key
        {
            get { return _Provider.Key; }
            set { _Provider.Key = value;  }
        }

        public byte[] IV
        {
            get { return _Provider.IV; }
            set { _Provider.IV = value; }
        }

        /// <summary>
        /// ToArray is called only after the writer and CryptoStream are disposed, because disposing
        /// them flushes the final padded block; MemoryStream.ToArray still works once the stream is
        /// closed.
        /// </summary>
        public byte[] Encrypt( string plainInput )
        {
            using (ICryptoTransform t = _Provider.CreateEncryptor( this.Key, this.IV ))
            {
                using (MemoryStream encryptedStream = new MemoryStream())
                {
                    using (CryptoStream encryptor = new CryptoStream( encryptedStream, t, CryptoStreamMode.Write ))
                    {
                        using (StreamWriter sw = new StreamWriter( encryptor ))
                        {
                            sw.Write( plainInput );
                        }
                    }

                    return encryptedStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Reverses Encrypt with the same Key and IV; a CryptographicException from bad or foreign
        /// input is not caught here and reaches the caller.
        /// </summary>
        public string Decrypt( byte[] encryptedInput )
        {
            string result = null;

            using (ICryptoTransform t = _Provider.CreateDecryptor( this.Key, this.IV ))
            {
                using (MemoryStream encryptedStream = new MemoryStream( encryptedInput ))
                {
                    using (CryptoStream decryptor = new CryptoStream( encryptedStream, t, CryptoStreamMode.Read ))
                    {
                        using (StreamReader sr = new StreamReader( decryptor ))
                        {
                            result = sr.ReadToEnd();
                        }
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Persistence of the user-scoped properties below goes through the provider type named here
    /// instead of the default local file provider.
    /// </summary>
    [SettingsProvider( typeof( RegistrySettingsProvider ) )]
	internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
	{
        // The path within HKEY_LOCAL_MACHINE
        private const string ALE_REG_LOCATION = "HKEY_LOCAL_MACHINE\\SOFTWARE\\LANLETRA\\LANLETRA LIVE! Explorer";

		/// <summary>
		/// Extension lists built by GetExts from the registry or the defaults in
		/// ReadRegistryValues; entries keep any leading dot exactly as written.
		/// </summary>
		private String[] _PhotoFileExts;
		private String[] _MusicFileExts;
		private String[] _VideoFileExts;
		/// <summary>
		/// Each Disable flag is true only when the registry holds a nonzero integer; a missing key
		/// or a value of another type leaves it false.
		/// </summary>
		private bool _DisableLocalTV = false;
		private bool _DisableOrb = false;
		private bool _DisableOrbTV = false;
		private bool _DisableDVRMSPreview = false;
		private bool _DisableHelpBar = false;
		private String _SearchWebUrl;
		private String _SearchWebName;
		private String _HomeUrl;
		private String _OrbServer;
		private String _UpdateServer;
		private String _OSVersion;
		private String _Version;
        private String _Build;
		private String _PartnerID;
		private String _UserID;
		private String _Language;
		private String _PrimaryLanguage;
		private String _SystemRegion;

        /// <summary>
        /// Keyed from the entry assembly hash and used only by DecryptStored when DPAPI cannot
        /// unprotect the stored bytes.
        /// </summary>
        private Rijndaelbox _Crypto;

        /// <summary>
        /// Written only by UpdateCheckNeeded, which reloads it from the saved LastUpdateCheck on
        /// each call.
        /// </summary>
        private DateTime _LastUpdateCheck;

		public Settings()
		{
            ReadRegistryValues();
            SetOSVersionInfo();
            Hash h = new Hash( Assembly.GetEntryAssembly() );

            _Crypto = new Rijndaelbox();
            byte[] key = new byte[16];
            int j = 0;
            // The key is the first 16 bytes of the 20-byte SHA-1 hash: j climbs with i, so key[0]
            // = SHA1[0] through key[15] = SHA1[15], and the wrap branch is not reached with a
            // 20-byte hash.
            for (int i = 0; i < 16; i++ )
            {
                key[i] = h.SHA1[j];
                if (j < h.SHA1.Length)
                {
                    j += 1;
                }
                else
                {
                    j = 0;
                }
            }
            _Crypto.Key = key;
            // The same 16 bytes serve as the IV, so the entry assembly file alone fixes how the
            // fallback format decrypts; a changed assembly file yields a different key.
            _Crypto.IV = key;
		}

		/// <summary>
		/// Registry.GetValue returns null when the key itself is missing and the given default when
		/// only the value is missing; the try blocks catch casts that fail on null or on a value of
		/// another type.
		/// </summary>
		private void ReadRegistryValues()
		{
            // Format could includes '.', or '|' delimited: "wav | mp3 | .wma"                    
			String exts = (String)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                "MusicFiles", null );
			// A missing key or value yields null here, so the built-in list is used instead.
			if (exts == null)
			{
				exts = "mp3 | wma | wav";
			}
			// With the default, "mp3 | wma | wav" becomes three trimmed entries: mp3, wma and wav.
			_MusicFileExts = GetExts( exts );

			exts = (String)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                "VideoFiles", null );
			if (exts == null)
			{
				exts = "avi | mpeg | mpg | dvr-ms | wmv";
			}
			_VideoFileExts = GetExts( exts );

			exts = (String)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                "PictureFiles", null );
			if (exts == null)
			{
				exts = "jpg | jpeg | png | bmp | gif | tiff";
			}
			_PhotoFileExts = GetExts( exts );

			try
			{
				// Unboxing null to int throws when the key is absent, and a string value throws
				// InvalidCastException; either way the catch turns the flag off.
				_DisableLocalTV = ((int)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                    "DisableLocalTV", 0 ) != 0);
			}
			catch
			{
				_DisableLocalTV = false;
			}

			try
			{
				_DisableOrb = ((int)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                    "DisableOnDemand", 0 ) != 0);
			}
			catch
			{
				_DisableOrb = false;
			}

			try
			{
				_DisableOrbTV = ((int)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                    "DisableOnDemandTV", 0 ) != 0);
			}
			catch
			{
				_DisableOrbTV = false;
			}

			try
			{
				_DisableDVRMSPreview = ((int)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                    "DisableDVRMSPreview", 0 ) != 0);
			}
			catch
			{
				_DisableDVRMSPreview = false;
			}

			try
			{
				_DisableHelpBar = ((int)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                    "DisableHelpBar", 0 ) != 0);
			}
			catch
			{
				_DisableHelpBar = false;
			}

			try
			{
				// The default applies only when the value is missing under an existing key;
				// GetSearchUrl later fills {0} with Language and {1} with the escaped search text.
				_SearchWebUrl = ((String)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                    "SearchWebUrl", "http://www.google.com/search?hl={0}&q={1}" ));
			}
			catch
			{
				_SearchWebUrl = "http://www.google.com/search?hl={0}&q={1}";
			}

			try
			{
				_HomeUrl = ((String)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                    "HomeUrl", "" ));
			}
			catch
			{
				_HomeUrl = "";
			}

			try
			{
				// The ?? covers a missing key, for which GetValue returns null rather than the
				// default.
				_OrbServer = ((String)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                    "OrbServer", "api.orb.com/orb" )) ?? "api.orb.com/orb";
			}
			catch
			{
				_OrbServer = "api.orb.com/orb";
			}

			try
			{
				_UpdateServer = ((String)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                    "UpdateServer", "programupdate.vendor.example" )) ?? "programupdate.vendor.example";
			}
			catch
			{
				_UpdateServer = "programupdate.vendor.example";
			}

			try
			{
				_SearchWebName = ((String)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                    "SearchWebName", "Google" ));
			}
			catch
			{
				_SearchWebName = "Google";
			}

			try
			{
				// A value of another type makes Version null here rather than the default, and
				// GetUpgradeCheckURL needs it non-null.
				_Version = ((String)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                    "Version", "1.0.1" ));
			}
			catch
			{
				_Version = null;
			}

			try
			{
				_Build = ((String)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                    "Build", "1000" ));
			}
			catch
			{
				_Build = null;
			}

			// See if they have any machine wide language setting
			SetLanguage();

			// UserID identifies the unique user metric for the user
			try
			{
				// The braces are stripped so a value like {1234-ABCD} is sent as 1234-ABCD in the
				// UserID parameter of GetRedirectURL.
				_UserID = (String)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                    "UserID", null );
				if (!String.IsNullOrEmpty( _UserID ))
				{
					_UserID = _UserID.Replace( "{", "" );
					_UserID = _UserID.Replace( "}", "" );
				}
			}
			catch
			{
				_UserID = null;
			}

			// Different retailers are identified by a custom code defined by the developer
			// the developer needs to register the code and its meaning with the vendor
			try
			{
                // The partner code is sent as the o parameter of the upgrade check and as
                // PartnerID in the redirect URL.
                _PartnerID = (String)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION,
                    "PartnerID", "00-00" );
			}
			catch
			{
				_PartnerID = "00-00";
			}
		}


        /// <summary>
        /// From machine registry or from the OS
        /// </summary>
        private void SetLanguage()
        {
            // Language setting is a code based on the localized display language of the OS.
            // This allows the redirect pages to use the Language code to select a language specific resource.
            try
            {
                // A null or empty registry value falls back to the UI culture tag just below.
                _Language = ((String)Microsoft.Win32.Registry.GetValue( ALE_REG_LOCATION, "Language", null ));
            }
            catch
            {
                _Language = null;
            }

            if (String.IsNullOrEmpty( _Language ))
            {
                // Use the IetfTag as our Language string
                // This should be something like  en-US or en-GB
				_Language = CultureInfo.CurrentUICulture.IetfLanguageTag;
            }

			// If the Language is a tag (en-US), determine what the language part is
			int hyphenPos = _Language.IndexOf( '-' );
			// For "en-US" the hyphen is at 2, giving "en"; "fr" has none and is used whole; a
			// hyphen at index 0 also keeps the whole string.
			if (hyphenPos > 0)
			{
				_PrimaryLanguage = _Language.Substring( 0, hyphenPos );
			}
			else
			{
				// Not a tag, so just use language string as the primary as well
				_PrimaryLanguage = _Language;
			}

            // System region is the localized time and date format of the OS
            // This allows developers to display time and date specific to that localized region.            
            _SystemRegion = CultureInfo.CurrentCulture.IetfLanguageTag;
        }

		private void SettingChangingEventHandler( object sender, SettingChangingEventArgs e )
		{

		}

		private void SettingsSavingEventHandler( object sender, CancelEventArgs e )
		{

		}

		public bool DisableDVRMSPreview
		{
			get { return _DisableDVRMSPreview; }
		}

		public bool DisableHelpBar
		{
			get { return _DisableHelpBar; }
		}

		public String[] PhotoFileExts
		{
			get { return _PhotoFileExts; }
		}

		public String[] MusicFileExts
		{
			get { return _MusicFileExts; }
		}

		public String[] VideoFileExts
		{
			get { return _VideoFileExts; }
		}

		/// <summary>
		/// Splits only on '|' and trims spaces around each entry; dots and case stay as written,
		/// and a string with no '|' gives a one-entry array.
		/// </summary>
		private String[] GetExts( string exts )
		{
			String[] exta;
			int i;

			exta = exts.Split( '|' );
			for (i = 0; i < exta.Length; i++)
			{
				exta[i] = exta[i].Trim();
			}
			return exta;
		}

        /// <summary>
        /// Both checks and records: when more than seven days have passed since the stored time, it
        /// saves the current time and returns true, so a second call right after returns false. It
        /// reads and saves through Default, not through the instance it is called on. The stored
        /// default of 0 decodes to DateTime.MinValue, so the first run reports that a check is
        /// needed.
        /// </summary>
        public bool UpdateCheckNeeded()
        {
            bool result = false;
            DateTime now = DateTime.Now;

            _LastUpdateCheck = DateTime.FromBinary( Default.LastUpdateCheck );
            _LastUpdateCheck.AddDays( 7.0 );

            if (now > _LastUpdateCheck.AddDays( 7.0 ))
            {
                result = true;
                Default.LastUpdateCheck = now.ToBinary();
                Default.Save();
            }

            return result;
        }

		public bool DisableLocalTV
		{
			get { return _DisableLocalTV; }
		}

		public bool DisableOrb
		{
			get { return _DisableOrb; }
		}

		public bool DisableOrbTV
		{
			get { return _DisableOrbTV; }
		}

		public string SearchWebUrl
		{
			get { return _SearchWebUrl; }
		}

		public string HomeUrl
		{
			get { return _HomeUrl; }
		}

		/// <summary>
		/// Host and path of the Orb web service, e.g. "api.orb.com/orb".
		/// </summary>
		public string OrbServer
		{
			get { return _OrbServer; }
		}

		public string SearchWebName
		{
			get { return _SearchWebName; }
		}

		/// <summary>
		/// Language fills {0}, and the text fills {1} after Uri.EscapeDataString, so "cats &amp;
		/// dogs" is sent as cats%20%26%20dogs.
		/// </summary>
		public string GetSearchUrl( string searchText )
		{
			// Need special escaping for the search text
			return String.Format( SearchWebUrl, Language, Uri.EscapeDataString( searchText ) );
		}

		/// <summary>
		/// Any exception from DecryptStored, whichever format it tried, makes this getter return
		/// null.
		/// </summary>
		public string Username
		{
			get
			{
				String val = null;

				try
				{
					val = DecryptStored( U );
				}
				catch
				{
					// something is broke
				}

				return val;
			}
			// Setting null stores the protected form of an empty string, so a later read returns
			// an empty string rather than null.
			set
			{
				U = EncryptStored( value );
			}
		}

		/// <summary>
		/// Same scheme as Username, over the P setting.
		/// </summary>
		public string Password
		{
			get
			{
				string val = null;

				try
				{
					val = DecryptStored( P );
				}
				catch
				{
					// something is broke
				}

				return val;
			}
			set
			{
				P = EncryptStored( value );
			}
		}

		/// <summary>
		/// UTF-8 bytes protected by DPAPI for the current Windows user with no extra entropy, so
		/// only that user can unprotect them.
		/// </summary>
		private byte[] EncryptStored( string value )
		{
			byte[] plain = Encoding.UTF8.GetBytes( value ?? String.Empty );
			return ProtectedData.Protect( plain, null, DataProtectionScope.CurrentUser );
		}

		/// <summary>
		/// DPAPI is tried first; only a CryptographicException switches to the Rijndael box, and
		/// any error there propagates to the Username or Password getter.
		/// </summary>
		private string DecryptStored( byte[] data )
		{
			try
			{
				byte[] plain = ProtectedData.Unprotect( data, null, DataProtectionScope.CurrentUser );
				return Encoding.UTF8.GetString( plain );
			}
			catch (CryptographicException)
			{
				// Values saved by earlier versions use the older format
				return _Crypto.Decrypt( data );
			}
		}

		public string Version
		{
			get { return _Version; }
		}

		public string Build
		{
			get { return _Build; }
		}

		public string Language
		{
			get { return _Language; }
		}

		public string PrimaryLanguage
		{
			get { return _PrimaryLanguage; }
		}

		public string  SystemRegion
		{
			get { return _SystemRegion; }
		}

		/// <summary>
		/// The enum member's name text is passed as the Type parameter of the redirect URL.
		/// </summary>
		public string GetRedirectURL( RedirectUrlType redirect )
		{
			return GetRedirectURL( redirect.ToString() );
		}

        /// <summary>
        /// Version must be non-null and have at least three dot-separated parts; "1.0.1" gives b=1,
        /// m=0, bb=1. The service is the machine-wide value UpdateServer.
        /// </summary>
        public string GetUpgradeCheckURL()
        {
            string[] verParts = Version.Split( '.' );
            // Index {5}, the update server, appears first as the host even though it is the last
            // argument.
            String url = String.Format( "http://{5}/UpgradeCheck.aspx?o={0}&l={1}&b={2}&m={3}&bb={4}",
                _PartnerID, _PrimaryLanguage, verParts[0], verParts[1], verParts[2], _UpdateServer );

            return url;
        }

		public string GetRedirectURL( string redirect )
		{
			String sFormat = "http://www.mediaportal.example/us/aleversioncheck.aspx?Type={0}&OSVersion={1}&Version={2}-{3}&PartnerID={4}&UserID={5}";
			String url;

			// Version and Language are joined by a hyphen, such as 1.0.1-en-US, and a null UserID
			// formats as an empty value.
			url = String.Format( sFormat, redirect, _OSVersion, Version, Language, _PartnerID, _UserID );
			return url;
		}

		private void SetOSVersionInfo()
		{
			System.Version OSVer = Environment.OSVersion.Version;
			// Version 6.1.7601 with culture en-US gives "6.1.7601-en-US"; this uses the formatting
			// culture, not the UI culture that Language may come from.
			this._OSVersion = String.Format( "{0}.{1}.{2}-{3}", OSVer.Major, OSVer.Minor, OSVer.Build, CultureInfo.CurrentCulture.IetfLanguageTag );
		}

        /// <summary>
        /// Built during type initialization, so the registry reads and hashing in the constructor
        /// run on first use of Settings; Synchronized wraps the instance for synchronized access
        /// from several threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized( new Settings() )));
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
        /// <summary>
        /// For the user-scoped settings, the DefaultSettingValue text is converted to the property
        /// type when nothing is stored, and changes persist only after Save, as UpdateCheckNeeded
        /// calls it.
        /// </summary>
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool RememberOrbLogin
        {
            get
            {
                return ((bool)(this["RememberOrbLogin"]));
            }
            set
            {
                this["RememberOrbLogin"] = value;
            }
        }
        
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool AutoOrbLogin
        {
            get
            {
                return ((bool)(this["AutoOrbLogin"]));
            }
            set
            {
                this["AutoOrbLogin"] = value;
            }
        }
        
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool HideMusicLessThan
        {
            get
            {
                return ((bool)(this["HideMusicLessThan"]));
            }
            set
            {
                this["HideMusicLessThan"] = value;
            }
        }
        
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool HideVideoLessThan
        {
            get
            {
                return ((bool)(this["HideVideoLessThan"]));
            }
            set
            {
                this["HideVideoLessThan"] = value;
            }
        }
        
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool HidePhotoLessThan
        {
            get
            {
                return ((bool)(this["HidePhotoLessThan"]));
            }
            set
            {
                this["HidePhotoLessThan"] = value;
            }
        }
        
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("30")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int HideMusicLength
        {
            get
            {
                return ((int)(this["HideMusicLength"]));
            }
            set
            {
                this["HideMusicLength"] = value;
            }
        }
        
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int HideVideoLength
        {
            get
            {
                return ((int)(this["HideVideoLength"]));
            }
            set
            {
                this["HideVideoLength"] = value;
            }
        }
        
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("640")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int HidePhotoWidth
        {
            get
            {
                return ((int)(this["HidePhotoWidth"]));
            }
            set
            {
                this["HidePhotoWidth"] = value;
            }
        }
        
        /// <summary>
        /// U and P have no default, so they read as null until Username or Password is set; they
        /// hold the bytes that EncryptStored produces.
        /// </summary>
        [UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public byte[] U
        {
            get
            {
                return ((byte[])(this["U"]));
            }
            set
            {
                this["U"] = value;
            }
        }
        
        [UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public byte[] P
        {
            get
            {
                return ((byte[])(this["P"]));
            }
            set
            {
                this["P"] = value;
            }
        }
        
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double AppWidth
        {
            get
            {
                return ((double)(this["AppWidth"]));
            }
            set
            {
                this["AppWidth"] = value;
            }
        }
        
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double AppHeight
        {
            get
            {
                return ((double)(this["AppHeight"]));
            }
            set
            {
                this["AppHeight"] = value;
            }
        }
        
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double AppPosX
        {
            get
            {
                return ((double)(this["AppPosX"]));
            }
            set
            {
                this["AppPosX"] = value;
            }
        }
        
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double AppPosY
        {
            get
            {
                return ((double)(this["AppPosY"]));
            }
            set
            {
                this["AppPosY"] = value;
            }
        }
        
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("Normal")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Windows.WindowState AppWindowState
        {
            get
            {
                return ((global::System.Windows.WindowState)(this["AppWindowState"]));
            }
            set
            {
                this["AppWindowState"] = value;
            }
        }
        
        /// <summary>
        /// Holds DateTime.ToBinary output for UpdateCheckNeeded; 0 decodes to DateTime.MinValue.
        /// </summary>
        [UserScopedSettingAttribute()]
        [DefaultSettingValueAttribute("0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public long LastUpdateCheck
        {
            get
            {
                return ((long)(this["LastUpdateCheck"]));
            }
            set
            {
                this["LastUpdateCheck"] = value;
            }
        }
    }
}
