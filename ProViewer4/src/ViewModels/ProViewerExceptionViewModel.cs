/*
 * Gathers details about an exception and posts them as a crash report form to a fixed HTTP
 * endpoint. SubmitBug, which SubmitCommand calls, first checks that Description is set. It then
 * calls SetException to build the report text into ExtraInformation and to replace Description
 * with a grouping key, and calls AppendAssemblyList. Finally it sends the URL-encoded form and
 * hands the reply to ParseResult. GetHashExceptionCode reads CurrentException, so that property
 * must be set before submitting, and BugSubmitted and CommandCanceled make later SubmitBug calls
 * return at once.
 */
using System;
using System.Net;
using System.Windows.Input;
using System.Windows;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using GalveTia.FENBETO;
using GalveTia.Wpf.Commands;
using ProViewer4.BugzScout;
using ProViewer4.Interfaces;
using System.IO;
using System.Windows.Markup;
using GalveTia.Wpf.Helpers;
using System.Net.NetworkInformation;

namespace ProViewer4.ViewModels
{
    public class ProViewerExceptionViewModel
        : ObservableObject, IProViewerExceptionViewModel
    {

        #region Fields

        private string _description;
        private Exception _exception;
        private string _unhandledExceptionContext;
        private string _customerEmail;
        private string _version;
        private RelayCommand _submitCommand;
        /// <summary>
        /// Set only in the constructor; they fill the ScoutUserName, ScoutProject and ScoutArea
        /// form fields.
        /// </summary>
        private readonly string _fogBugzUrl;
        private readonly string _fogBugzUsername;
        private readonly string _fogBugzProject;
        private readonly string _fogBugzArea;
        private string _extraInformation;
        private string _email;
        private bool _forceNewBug;
        private WebRequest _request;
        private bool _commandCanceled;

        #endregion

        #region Constructors

        public ProViewerExceptionViewModel()
        {
            _fogBugzUrl = "https://crashreports.example/scoutSubmit.asp";
            _fogBugzUsername = "virtual_bugreport_user";
            _fogBugzProject = "Field Crash Reports";
            _fogBugzArea = "ProViewer 4";
            BugSubmitted = false;
            ForceNewBug = false;
        }
        #endregion

        #region Properties

        public bool CommandCanceled
        {
            get { return _commandCanceled; }
            set { _commandCanceled = value; }
        }

        /// <summary>
        /// Gets the submit command.
        /// </summary>
        public ICommand SubmitCommand
        {
            get
            {
                // Created on first read and reused. Its can-execute test is CanSubmit, and it
                // calls SubmitBug with requireSuccess false, so an unrecognised reply is only
                // traced.
                return _submitCommand ??
                       (_submitCommand = new
                           RelayCommand(
                               () => SubmitBug(), () => CanSubmit));
            }
        }


        public bool CanSubmit
        {
            // False until an exception is given, and false again once SubmitBug has marked the
            // report sent, even if the send then failed.
            get { return CurrentException != null && !BugSubmitted; }
        }


        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (BugSubmitted)
                {
                    _request.Abort();
                }
                return null;
            }
        }


        public bool CanCancel
        {
            get { return true; }
        }

        public bool BugSubmitted { get; set; }

        public Exception CurrentException
        {
            get { return _exception; }
            set
            {
                // Compared by reference, so assigning the same exception object again raises no
                // notice.
                if (!ReferenceEquals(_exception, value))
                {
                    _exception = value;
                    RaisePropertyChanged(() => CurrentException);
                }

            }
        }

        public string UnhandledExceptionContext
        {
            get { return _unhandledExceptionContext; }
            set
            {
                if (_unhandledExceptionContext != value)
                {
                    _unhandledExceptionContext = value;
                    RaisePropertyChanged(() => UnhandledExceptionContext);
                }
            }
        }

        public string CustomerEmail
        {
            get { return _customerEmail; }
            set
            {
                if (_customerEmail != value)
                {
                    _customerEmail = value;
                    RaisePropertyChanged(() => CustomerEmail);
                }
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    RaisePropertyChanged(() => Description);
                }
            }
        }

        public string Version
        {
            get { return _version; }
            set
            {
                if (_version != value)
                {
                    _version = value;
                    RaisePropertyChanged(() => Version);
                }
            }
        }

        public string ExtraInformation
        {
            get { return _extraInformation; }
            set
            {
                if (_extraInformation != value)
                {
                    _extraInformation = value;
                    RaisePropertyChanged(() => ExtraInformation);
                }
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                if (_email != value)
                {
                    _email = value;
                    RaisePropertyChanged(() => Email);
                }
            }
        }

        public bool ForceNewBug
        {
            get { return _forceNewBug; }
            set
            {
                if (_forceNewBug != value)
                {
                    _forceNewBug = value;
                    RaisePropertyChanged(() => ForceNewBug);
                }
            }
        }

        public string DefaultMsg
        {
            // Throws NullReferenceException while CurrentException is null.
            get { return CurrentException.ToString(); }
        }

        public string GalvetiaSdkVersion
        {
            get
            {
                try
                {
                    // The third version part is always written as 0. Any exception while reading
                    // the SDK values is returned as text, so the report line still gets a value.
                    string sdkVersion = String.Format("{0}.{1}.{2}.{3}", ZALVENOR.SDK.MajorVersion,
                                                      ZALVENOR.SDK.MinorVersion,
                                                      0,
                                                      ZALVENOR.SDK.BuildNumber);
                    return sdkVersion;
                }
                catch (Exception ex)
                {
                    return ex.ToString();
                }

            }

        }

        /// <summary>
        /// Builds the report for ex and adds it to ExtraInformation, after a newline when text is
        /// already there. The sections come in this order: user comments, runtime and SDK versions,
        /// the GetExceptionDescription summary, and optionally user, machine and IP address. Then
        /// come the unhandled context, the trimmed stack lines, and every readable property of ex
        /// and of each inner exception. Both arguments are required; versionFormat is a composite
        /// format for the entry assembly's four version parts.
        /// </summary>
        public void SetException(Exception ex, bool addUserAndMachineInformation, string versionFormat)
        {
               if( ex == null)
                {
                    throw new ArgumentNullException("ex");
                }

                if( String.IsNullOrEmpty(versionFormat))
                {
                    throw new ArgumentNullException("versionFormat");
                }

            StringBuilder sb = new StringBuilder();
            // The user's text moves into the report here, and Description is emptied so the stack
            // loop below can refill it with the grouping key.
            if (!string.IsNullOrEmpty(Description))
            {
                sb.AppendLine("User Comments:");
                sb.AppendLine(Description);
                sb.AppendLine();
                Description = string.Empty;
            }

            sb.Append(Environment.NewLine + ".NET Runtime: " + Environment.Version + Environment.NewLine);
            sb.Append("GalveTia SDK Version: " + GalvetiaSdkVersion + Environment.NewLine);
            sb.AppendLine(GetExceptionDescription(ex, versionFormat));

            if (addUserAndMachineInformation)
            {
                sb.AppendFormat(Properties.Resources.Username + Environment.NewLine, Environment.UserName);
                sb.AppendFormat(Properties.Resources.MachineName + Environment.NewLine, Environment.MachineName);

                //get IP address list on the machine
                IPHostEntry hostEntry = Dns.GetHostEntry(Environment.MachineName);
                // Only the first address returned by the lookup is written.
                sb.AppendFormat(Properties.Resources.IPAddress + Environment.NewLine, hostEntry.AddressList[0]);
                sb.AppendLine();
            }

            if (!string.IsNullOrEmpty(UnhandledExceptionContext))
            {
                sb.Append("Unhandled Exception Context: " + UnhandledExceptionContext + Environment.NewLine);
                sb.AppendLine();
            }

            sb.AppendLine(Properties.Resources.Stacktrace);

            // Splitting on '\r' and '\n' separately turns each CRLF into an empty entry. The empty
            // check below drops those. An exception never thrown has no stack trace.
            string[] lines = (ex.StackTrace ?? string.Empty).Split(new[] { '\r', '\n' });
            foreach (string line in lines)
            {
                // Only the first split entry fills the key, because afterwards Description is no
                // longer empty. The key is therefore the message, the first stack line (empty with
                // no stack trace) and GetHashExceptionCode, which reads CurrentException rather
                // than ex. If Description was null on entry, no key is made.
                if (Description == String.Empty)
                {
                    //We need to do this to group similar types of Exceptions together
                    Description = String.Format("{0}{1}{2}{3}Hash Code: {4}{5}",

                        ex.Message, Environment.NewLine, line, Environment.NewLine,
                        this.GetHashExceptionCode(), Environment.NewLine);
                }

                if (!string.IsNullOrEmpty(line))
                {
                    sb.AppendFormat("{0}" + Environment.NewLine, line.Trim());
                }
            }
            if (Description == String.Empty)
            {
                Description = String.Format("{0}{1}Hash Code:({2}){3}", ex.Message, Environment.NewLine, this.GetHashCode(),Environment.NewLine);
            }

            sb.Append(Environment.NewLine);

            // Anchored, so only these three exact names, in any letter case, are left out of the
            // dump.
            Regex reIgnoredProperty = new Regex("^(StackTrace|Source|TargetSite)$", RegexOptions.IgnoreCase);
            // Walks ex and then each inner exception, reusing ex until it is null. Every public
            // property with a non-null value is written as Name=value, including InnerException
            // through its ToString. Before moving down a level, the inner-exception label is
            // written, after a blank line if this level printed anything.
            while (ex != null)
            {
                PropertyInfo[] properties = ex.GetType().GetProperties();
                bool first = true;
                foreach (PropertyInfo property in properties)
                {
                    if (!reIgnoredProperty.Match(property.Name).Success)
                    {
                        object value = property.GetValue(ex, null);
                        if (value != null)
                        {
                            sb.AppendFormat("{0}={1}" + Environment.NewLine, property.Name, value);
                            first = false;
                        }
                    }
                }

                if (ex.InnerException != null)
                {
                    if (!first)
                    {
                        sb.Append(Environment.NewLine);
                    }
                    sb.Append(Properties.Resources.InnerException + " ");
                }

                ex = ex.InnerException;
            }

            if (string.IsNullOrEmpty(ExtraInformation))
            {
                ExtraInformation = sb.ToString();
            }
            else
            {
                ExtraInformation = ExtraInformation + Environment.NewLine + sb;
            }
        }

        private void AppendAssemblyList()
        {
            StringBuilder sb = new StringBuilder();
            if (ExtraInformation == null)
            {
                ExtraInformation = "";
            }
            else if (ExtraInformation.Length > 0)
            {
                sb.Append(Environment.NewLine);
            }

            sb.Append(Properties.Resources.Assemblies + Environment.NewLine);
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                sb.AppendFormat("   {0}, {1}" + Environment.NewLine, asm.GetName().Name, asm.GetName().Version.ToString());
            }
            ExtraInformation += sb.ToString();
        }

        /// <summary>
        /// Returns one line for grouping reports: the exception type name, any ErrorCode or HResult
        /// values, the first usable stack location and the entry assembly version.
        /// </summary>
        private string GetExceptionDescription(Exception ex, string versionFormat)
        {


            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            if (string.IsNullOrEmpty(versionFormat))
            {
                throw new ArgumentNullException("versionFormat");
            }
            StringBuilder sb = new StringBuilder();
            //Create a unique Exception Description for each category
            //Exception -> Exception.Message -> Stacktrace Method where it occurs.

            sb.Append(ex.GetType().Name);
            Regex reErrorCode = new Regex("^(ErrorCode|HResult)$", RegexOptions.IgnoreCase);

            foreach (PropertyInfo property in ex.GetType().GetProperties())
            {
                if (reErrorCode.Match(property.Name).Success && property.CanRead && property.GetIndexParameters().Length == 0)
                {
                    object value = property.GetValue(ex, null);
                    if (value != null)
                    {
                        string text = value.ToString();
                        // A value whose ToString gives only its type's full name carries nothing
                        // useful and is left out.
                        if (text != value.GetType().FullName)
                        {
                            sb.AppendFormat(" {0}={1}", property.Name, text);
                        }
                    }
                }
            }

            Regex reFunction = new Regex("at\\s+.+\\.(?<methodname>[^)]+)\\(.*\\)\\s+in\\s+.+\\\\(?<filename>[^:\\\\]+):line\\s+(?<linenumber>[0-9]+)", RegexOptions.IgnoreCase);
            bool found = false;

            if(ex.StackTrace != null)
            {
                string[] lines = ex.StackTrace.Split(new[] { '\r', '\n' });
                foreach (string line in lines)
                {
                    Match m = reFunction.Match(line);
                    if (m.Success)
                    {
                        sb.AppendFormat(" ({0}:{1}:{2})", m.Groups["filename"].Value, m.Groups["methodname"].Value, m.Groups["linenumber"].Value);
                        found = true;
                        break;
                    }
                }
            }


            if (!found)
            {
                // Without file info, the first frame whose full method name does not start with
                // "System." in any case is used, so "at MyApp.Loader.Load()" gives "
                // (MyApp.Loader.Load)".
                Regex reMethodName = new Regex("at\\s+(?<methodname>[^(]+)\\(.*\\)", RegexOptions.IgnoreCase);
                if (ex.StackTrace != null )
                {
                   string[]  lines = ex.StackTrace.Split(new[] { '\r', '\n' });
                    

                    foreach (string line in lines)
                    {
                        Match match = reMethodName.Match(line);
                        if (match.Success && !match.Groups["methodname"].Value.ToUpper().StartsWith("SYSTEM."))
                        {
                            sb.AppendFormat(" ({0})", match.Groups["methodname"].Value);
                            found = true;
                            break;
                        }
                    }
                }
            }

            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly != null)
            {
                AssemblyName name = assembly.GetName();
                if (name.Version != null)
                {
                    string text = string.Format(versionFormat, name.Version.Major, name.Version.Minor, name.Version.Build, name.Version.Revision);
                    sb.AppendFormat(" V{0}", text);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Runs on the calling thread and blocks while sending and reading the reply. Any exception
        /// in the try block is traced and then ends the process through Environment.FailFast when
        /// an IApp is present; without one it is dropped. This covers the argument checks and what
        /// ParseResult throws when requireSuccess is true.
        /// </summary>
        public void SubmitBug(bool requireSuccess = false)
        {
            // This text also becomes the versionFormat when no IApp is available; it has no
            // placeholders, so it appears literally after V.
            string version = "Application was Null, could not get Version";
            IApp app = Application.Current as IApp;
            if (app != null)
            {
                app.ProViewerTrace.TraceInfo("Preparing to Submit Bug");

                version = app.Version;
            }


            try
            {
                if (BugSubmitted || CommandCanceled)
                    return;

                if (String.IsNullOrEmpty(Description))
                {
                    throw new ArgumentNullException("Description");
                }

                if (String.IsNullOrEmpty(_fogBugzProject))
                {
                    throw new ArgumentNullException("Project");
                }


                if (String.IsNullOrEmpty(_fogBugzArea))
                {
                    throw new ArgumentNullException("Area");
                }


                // Passing true means the user name, machine name and an IP address always go into
                // the report.
                SetException(CurrentException, true, version);
                AppendAssemblyList();
                // A null email becomes empty, so the check below leaves the Email field out.
                CustomerEmail = CustomerEmail ?? string.Empty;

                //specific fields from fogbugz that you need to pass. These fields are required in order for the scoutSubmit feature to work.

                string strRequestBugForm = "";

                //required fields
                strRequestBugForm += ("Description" + '=' + HttpUtility.UrlEncode(Description));
                if (!String.IsNullOrEmpty(ExtraInformation))
                    strRequestBugForm += ("&" + "Extra" + '=' + HttpUtility.UrlEncode(ExtraInformation));
                if (!String.IsNullOrEmpty(CustomerEmail))
                    strRequestBugForm += ("&" + "Email" + '=' + HttpUtility.UrlEncode(CustomerEmail));

                strRequestBugForm += "&ScoutUserName" + '=' + HttpUtility.UrlEncode(_fogBugzUsername);
                strRequestBugForm += "&ScoutProject" + '=' + HttpUtility.UrlEncode(_fogBugzProject);
                strRequestBugForm += "&ScoutArea" + '=' + HttpUtility.UrlEncode(_fogBugzArea);

                strRequestBugForm += "&ForceNewBug=" + '0';
                // Set before the request goes out, so CanSubmit turns false and later calls return
                // early even if the POST then fails.
                BugSubmitted = true;

                _request = WebRequest.Create(_fogBugzUrl);
                // The timeout is in milliseconds: ten seconds for getting the request stream and
                // for the response.
                _request.Timeout = 10000;
                // The body is name=value pairs joined by &, each value URL-encoded, which matches
                // this content type. Encoded text is plain ASCII, so the ASCII byte conversion
                // below keeps every character and its length equals the byte count.
                _request.ContentType = "application/x-www-form-urlencoded";
                _request.Method = "POST";

                // Create a new string object to POST to the url
                byte[] byteArray = Encoding.ASCII.GetBytes(strRequestBugForm);

                // Set the ContentLength property of the Fogbugz WebRequest.
                _request.ContentLength = byteArray.Length;

                // Get the request stream.
                Stream dataStream = _request.GetRequestStream();

                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);

                // Close the Stream object.
                dataStream.Close();


                if (app != null)
                {
                    app.ProViewerTrace.TraceInfo("Submitted Bug");
                }


                // The reply is read whole and trimmed before parsing. The trace just above is
                // written after the body is sent but before the reply is requested.
                WebResponse response = _request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string result = sr.ReadToEnd().Trim();
                sr.Dispose();
                response.Close();

                // With requireSuccess false, a reply without a Success tag only leads to this
                // trace entry.
                if (!ParseResult(result, requireSuccess))
                {
                    if (app != null)
                        app.ProViewerTrace.TraceInfo("ProViewer4 SubmitBug returned an error response: " + result);
                }


            }
            catch (Exception ex)
            {
                if (app != null)
                {
                    app.ProViewerTrace.TraceException(ex);
                    Environment.FailFast("ProViewer4 SubmitBug failed with an exception", ex );
                }
            }


        }

        /// <summary>
        /// Looks for a Success element anywhere in the reply. Without Singleline, "." does not
        /// cross line breaks, so each tag pair must sit on one line. When Success is absent and
        /// requireSuccess is set, &lt;Error&gt;Bad area&lt;/Error&gt; becomes a
        /// BugReportSubmitException with "Bad area"; any other reply becomes an
        /// InvalidOperationException.
        /// </summary>
        private bool ParseResult(string result, bool requireSuccess)
        {
            Match match = Regex.Match(result, "<Success>(?<message>.*)</Success>", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                return true;
            }

            if (!requireSuccess)
            {
                return false;
            }


            match = Regex.Match(result, "<Error>(?<message>.*)</Error>", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                throw new BugReportSubmitException(match.Groups["message"].Value);
            }
            throw new InvalidOperationException(Properties.Resources.UnableToProcessResult);
        }

        /// <summary>
        /// Joins the hash codes of the type name, message and stack trace of CurrentException,
        /// which must not be null; a missing stack trace is hashed as an empty string.
        /// </summary>
        public string GetHashExceptionCode()
        {
            return string.Format("ExceptionHashCode={0},MessageHashCode={1};StackTraceHashCode={2}",
                                 CurrentException.GetType().Name.GetHashCode() , CurrentException.Message.GetHashCode (), (CurrentException.StackTrace ?? string.Empty).GetHashCode ());
        }
        #endregion
    }
}
