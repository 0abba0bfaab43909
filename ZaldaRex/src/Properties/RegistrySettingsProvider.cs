/*
 * Both calls work on one subkey of HKEY_CURRENT_USER, built from CompanyKey and ApplicationName.
 * The settings system calls GetPropertyValues to load every property and SetPropertyValues to
 * save, so changing ApplicationName before either call changes which key is read or written. Only
 * changed, user-scoped values are written back; a null serialized value deletes its registry
 * value.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using Microsoft.Win32;

namespace ZaldaRex.Properties
{
	/// <summary>
	/// Keeps the user-scoped settings as values of the program's key under HKEY_CURRENT_USER:
	/// text as strings, binary settings as bytes. A setting never saved gives its default.
	/// </summary>
	public class RegistrySettingsProvider : SettingsProvider
	{
		private const string CompanyKey = "Software\\LANLETRA";
		private string _ApplicationName = "LANLETRA LIVE! Explorer";

		public override string ApplicationName
		{
			get { return _ApplicationName; }
			set { _ApplicationName = value; }
		}

		public override void Initialize( string name, NameValueCollection config )
		{
			// ProviderBase.Initialize throws on a null or empty name, so the type's own name is
			// supplied in that case.
			base.Initialize( String.IsNullOrEmpty( name ) ? "RegistrySettingsProvider" : name, config );
		}

		private string KeyPath
		{
			get { return CompanyKey + "\\" + ApplicationName; }
		}

		public override SettingsPropertyValueCollection GetPropertyValues( SettingsContext context, SettingsPropertyCollection collection )
		{
			SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
			// OpenSubKey gives null when the key has never been created, for example before the
			// first save; every property is then loaded with no stored value.
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey( KeyPath ))
			{
				foreach (SettingsProperty property in collection)
				{
					SettingsPropertyValue value = new SettingsPropertyValue( property );
					object stored = key == null ? null : key.GetValue( property.Name );
					if (stored != null)
					{
						// SerializedValue is set only when something was stored. Left unset, the
						// value is built from the property's DefaultValue when it is first read.
						value.SerializedValue = stored;
					}
					// Freshly loaded values are marked clean, so a Save without changes writes
					// nothing back.
					value.IsDirty = false;
					values.Add( value );
				}
			}
			return values;
		}

		public override void SetPropertyValues( SettingsContext context, SettingsPropertyValueCollection collection )
		{
			// CreateSubKey opens the key, or creates it on the first save.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey( KeyPath ))
			{
				foreach (SettingsPropertyValue value in collection)
				{
					// Application-scoped settings are never written here, so they always keep
					// their defaults.
					if (!value.IsDirty || !value.Property.Attributes.ContainsKey( typeof( UserScopedSettingAttribute ) ))
					{
						continue;
					}
					object serialized = value.SerializedValue;
					// A byte array keeps its bytes as a binary value; any other serialized form is
					// stored as its string.
					if (serialized is byte[])
					{
						key.SetValue( value.Name, serialized, RegistryValueKind.Binary );
					}
					else if (serialized != null)
					{
						key.SetValue( value.Name, serialized.ToString(), RegistryValueKind.String );
					}
					else
					{
						// The false argument makes deleting an absent value a no-op instead of an
						// error.
						key.DeleteValue( value.Name, false );
					}
					value.IsDirty = false;
				}
			}
		}
	}
}
