/*
 * Holds the data model for plugin tasks and categories. Task is a plain set of settable strings
 * plus Priority. LaunchTask adds a command to start, ways to detect whether its program is
 * installed, and a region and language filter. Category carries display strings and can be cloned.
 */
using System;
using System.Windows;

namespace Ixdalio.WPF.Windows.PluginSupport
{
    /// <summary>
    /// Every property is a plain getter and setter with no validation; unset strings stay null and
    /// Priority starts at 0.
    /// </summary>
    public class Task
    {
        private String _Name;
        private String _Url;
        private Uri _ThumbnailUri;
        private String _Description;
        private FrameworkElement _Thumbnail;
        private String _CategoryKey;
        private String _Key;
        private String _Tag;

        /// <summary>
        /// LaunchTask.ShouldShow reads these four filter lists as text searched by substring.
        /// </summary>
        private String _AllowedRegions;
        private String _AllowedLanguages;
        private String _ExcludedRegions;
        private String _ExcludedLanguages;
        private int _Priority;

        public String Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public String AllowedRegions
        {
            get { return _AllowedRegions; }
            set { _AllowedRegions = value; }
        }

        public String AllowedLanguages
        {
            get { return _AllowedLanguages; }
            set { _AllowedLanguages = value; }
        }

        public String ExcludedRegions
        {
            get { return _ExcludedRegions; }
            set { _ExcludedRegions = value; }
        }

        public String ExcludedLanguages
        {
            get { return _ExcludedLanguages; }
            set { _ExcludedLanguages = value; }
        }


        public String Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        public String Key
        {
            get { return _Key; }
            set { _Key = value; }
        }
        public String Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }
        public String Url
        {
            get { return _Url; }
            set { _Url = value; }
        }
        public Uri ThumbnailUri
        {
            get { return _ThumbnailUri; }
            set { _ThumbnailUri = value; }
        }
        public FrameworkElement Thumbnail
        {
            get { return _Thumbnail; }
            set { _Thumbnail = value; }
        }

        public String CategoryKey
        {
            get { return _CategoryKey; }
            set { _CategoryKey = value; }
        }

        public int Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
        }
    }

    /// <summary>
    /// Creates a specialized Task that launches a program
    /// </summary>
    public class LaunchTask : Task
    {
        private String _InstalledFilePath;
        private String _InstalledRegistryKey;
        private String _InstalledRegistryValue;
        private String _Command;
        private String _CommandParameters;

        /// <summary>
        /// InstalledFilePath, InstalledRegistryKey and InstalledRegistryValue drive IsInstalled and
        /// NeedDetectInstalled; Command and CommandParameters drive Launch.
        /// </summary>
        public String InstalledFilePath
        {
            get { return _InstalledFilePath; }
            set { _InstalledFilePath = value; }
        }

        public String InstalledRegistryKey
        {
            get { return _InstalledRegistryKey; }
            set { _InstalledRegistryKey = value; }
        }

        public String InstalledRegistryValue
        {
            get { return _InstalledRegistryValue; }
            set { _InstalledRegistryValue = value; }
        }

        public String Command
        {
            get { return _Command; }
            set { _Command = value; }
        }

        public String CommandParameters
        {
            get { return _CommandParameters; }
            set { _CommandParameters = value; }
        }

        /// <summary>
        /// False only when no install check is configured (file path, registry key and registry
        /// value all empty) and a Command is set; every other combination, an all-empty task
        /// included, needs detection.
        /// </summary>
        public bool NeedDetectInstalled
        {
            get
            {
                bool needDetect = true;
                if (String.IsNullOrEmpty(this.InstalledFilePath) &&
                    String.IsNullOrEmpty(this.InstalledRegistryKey) &&
                    String.IsNullOrEmpty(this.InstalledRegistryValue))
                {
                    if (!String.IsNullOrEmpty(this.Command))
                    {
                        needDetect = false;
                    }
                }
                return needDetect;
            }
        }

        public bool IsInstalled
        {
            get
            {
                bool installed = false;
                // The file path may contain environment variables: '%ProgramFiles%\App\app.exe' is
                // expanded before File.Exists is asked.
                if (!String.IsNullOrEmpty(this.InstalledFilePath))
                {
                    String installerPath = Environment.ExpandEnvironmentVariables(this.InstalledFilePath);
                    installed = System.IO.File.Exists(installerPath);
                }

                // The registry is consulted only when the file check did not find the program and
                // both the key and the value name are set.
                if (!installed &&
                    !String.IsNullOrEmpty(this.InstalledRegistryKey) &&
                    !String.IsNullOrEmpty(this.InstalledRegistryValue))
                {
                    try
                    {
                        // InstalledRegistryKey must be a full key name beginning with a root such
                        // as HKEY_LOCAL_MACHINE. GetValue returns null for a missing key and, with
                        // null as the default, for a missing value, so either counts as not
                        // installed; an unknown root throws and is caught.
                        Object value = Microsoft.Win32.Registry.GetValue(this.InstalledRegistryKey, this.InstalledRegistryValue, null);
                        installed = value != null;
                    }
                    catch
                    {
                        installed = false;
                    }
                }
                return installed;
            }
        }

        public bool ShouldShow(String strLocale, String strLanguage)
        {
            bool show = true;
            // no restrictions then display this task
            if (String.IsNullOrEmpty(this.AllowedRegions) &&
                String.IsNullOrEmpty(this.AllowedLanguages) &&
                String.IsNullOrEmpty(this.ExcludedRegions) &&
                String.IsNullOrEmpty(this.ExcludedLanguages))
            {
                // With all four lists empty, the task shows for any locale and language, null ones
                // included.
                return true;
            }

            // Only the first non-empty list, in the order allowed languages, allowed regions,
            // excluded languages, excluded regions, is applied; the rest are ignored. Matching is
            // a substring search: AllowedLanguages 'en;fr' shows the task for 'fr' and also for
            // 'e', and an empty strLanguage matches at position 0. A null argument throws when its
            // list is searched.
            if (!String.IsNullOrEmpty(this.AllowedLanguages))
            {
                if (this.AllowedLanguages.IndexOf(strLanguage) < 0)
                {
                    show = false;
                }
            }
            else if (!String.IsNullOrEmpty(this.AllowedRegions))
            {
                if (this.AllowedRegions.IndexOf(strLocale) < 0)
                {
                    show = false;
                }
            }
            else if (!String.IsNullOrEmpty(this.ExcludedLanguages))
            {
                if (this.ExcludedLanguages.IndexOf(strLanguage) > -1)
                {
                    show = false;
                }
            }
            else if (!String.IsNullOrEmpty(this.ExcludedRegions))
            {
                if (this.ExcludedRegions.IndexOf(strLocale) > -1)
                {
                    show = false;
                }
            }
            return show;
        }

        public bool Launch()
        {
            bool success = false;
            try
            {
                // A null Command makes ExpandEnvironmentVariables throw, which the catch turns
                // into false; Process.Start returning null, as when no new process is started,
                // also gives false.
                String executable = Environment.ExpandEnvironmentVariables(this.Command);
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(executable, this.CommandParameters);
                success = (p != null);
                if (success)
                {
                    // The process runs on; only this handle to it is released.
                    p.Dispose();
                }
            }
            catch
            {
                success = false;
            }
            return success;
        }
    }

    public class Category : ICloneable  
    {
        private String _Name;
        private String _Description;
        private String _Key;
        private String _Tooltip;
        private String _IconData;
        private String _IconPadding;

        public String Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public String Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        public String Tooltip
        {
            get { return _Tooltip; }
            set { _Tooltip = value; }
        }

        public String Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        public String IconData
        {
            get { return _IconData; }
            set { _IconData = value; }
        }

        public String IconPadding
        {
            get { return _IconPadding; }
            set { _IconPadding = value; }
        }

        /// <summary>
        /// Builds a new Category and copies the Name, Description, Key and Tooltip strings into it.
        /// </summary>
        public Object Clone()
        {
            Category c = new Category();
            c._Name = _Name;
            c._Description = _Description;
            c._Key = _Key;
            c._Tooltip = _Tooltip;
            return c;
        }
    }
}
