/*
 * Fills an About dialog from metadata attributes of the running assembly. The constructor reads
 * each public property once and copies its text into the named labels and text box. Each property
 * queries the executing assembly on every read, so nothing is cached. A missing attribute gives an
 * empty string, except for the title, which falls back to the assembly's file name. The OK
 * button's click handler only closes the window.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace AutoHotKeyMelnoDex {
    public partial class AboutWindow:Window {
        public AboutWindow() {
            // InitializeComponent must run first, since it creates the labels and text box that
            // the following lines assign.
            InitializeComponent();
            this.Title = String.Format("About {0}", AssemblyTitle);
            this.labelProductName.Content = AssemblyProduct;
            this.labelVersion.Content = String.Format("Version {0}", AssemblyVersion);
            this.labelCopyright.Content = AssemblyCopyright;
            this.labelCompanyName.Content = AssemblyCompany;            
            this.textBoxDescription.Text = AssemblyDescription;
        }

        /// <summary>
        /// Returns the first AssemblyTitleAttribute when its text is non-empty; with no attribute,
        /// or with Title set to "", control falls through to the file-name fallback.
        /// </summary>
        public string AssemblyTitle {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute),false);
                if (attributes.Length > 0) {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != "") {
                        return titleAttribute.Title;
                    }
                }

                // CodeBase is a location in URI form; GetFileNameWithoutExtension keeps only its
                // last segment, so a code base ending in "App.exe" gives "App".
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public string AssemblyDescription {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute),false);
                if (attributes.Length == 0) {
                    return "";
                }

                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute),false);
                if (attributes.Length == 0) {
                    return "";
                }

                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute),false);
                if (attributes.Length == 0) {
                    return "";
                }

                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany {
            get {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute),false);
                if (attributes.Length == 0) {
                    return "";
                }

                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e) => Close();       
        
    }
}
