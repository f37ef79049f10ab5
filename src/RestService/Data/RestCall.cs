/*
 * Wraps a REST API behind typed calls. The GET helpers build a resource path and hand it to
 * Execute, or to ExecuteVersioninfo for the version check. Those add the api-key header (Execute
 * also adds the add-in version headers), run the request synchronously with RestSharp, turn
 * transport failures and selected HTTP statuses into ApplicationException, and deserialize the
 * body into the requested type with Json.NET. The POST and PUT helpers build their own client on
 * the base URL plus an api/v1 or api/v2 segment, send form fields or a gzip-compressed snake_case
 * JSON body, and return the raw response text. Each method that sends a request catches its own
 * ApplicationException, appends details to a per-user log file and shows a modal error box, then
 * returns null, false or default. The only state shared between calls is the base URL and key from
 * the constructor; every call creates a fresh RestClient.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using DraveRio.RevitTools;
using RestService.Data;
using RestSharp;
using System;
using System.Collections.Generic;

using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;

using System.Runtime.InteropServices;


using System.Windows;
using System.Windows.Forms;
using System.Text;

namespace RestService.Data
{ 
    /// <summary>
    /// The Guid attribute fixes the COM class identifier for this type, so changing it changes the
    /// identity that COM clients see.
    /// </summary>
    [Guid("AE33A93B-0D8B-4C99-9FC8-6F77AB1ADC30")]
    public class RestCall
    {
        const Method POST_Method = Method.Post;
        const Method PUT_Method = Method.Put;
        /// <summary>
        /// Root address for every client. GET resources start with "api/..." and the POST helpers
        /// append "api/v1" or "api/v2" by plain string concatenation, so the value must end with a
        /// slash for both forms to produce a well-formed path.
        /// </summary>
        private readonly string _BaseUrl;
        /// <summary>
        /// Sent as the "api-key" HTTP header on every request this class makes; it is the only
        /// credential used.
        /// </summary>
        private readonly string _secretKey;


        /// <summary>
        /// Shows a modal WPF message box, so the calling thread blocks until the user dismisses it.
        /// Every catch block calls it after logging, which means a failed request always interrupts
        /// the user.
        /// </summary>
        private static void ShowError(string msg)
        {   
            System.Windows.MessageBox.Show($"Error: {msg}\nCheck the log for more information", "QUAVOVEX Nordic - Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }




        /// <summary>
        /// Only stores the two values; nothing is validated or contacted until a request method
        /// runs.
        /// </summary>
        public RestCall(string secretKey, string BaseUrl)
        {
            _secretKey = secretKey;
            _BaseUrl = BaseUrl;
        }

        /// <summary>
        /// A failure counts as transport-level only when RestSharp recorded an exception and either
        /// the exchange did not complete or no HTTP status arrived (StatusCode 0). For example, a
        /// DNS failure gives ResponseStatus Error and StatusCode 0, so this returns true. A
        /// completed response carrying an HTTP error status returns false and is left to the status
        /// checks further down.
        /// </summary>
        private static bool IsTransportError(RestResponse response)
                => response.ErrorException != null
                && (response.ResponseStatus != ResponseStatus.Completed
                    || response.StatusCode == 0);

        /// <summary>
        /// Shared GET pipeline for the typed getters. It adds the key and version headers, executes
        /// the request, and then chooses a path by response shape: a transport error throws; an
        /// empty body is checked for 401, connectivity and 500 and otherwise yields default(T); a
        /// non-empty body goes through the job-status, keynote and status-description checks before
        /// being deserialized into T. Only ApplicationException is caught, where it is logged and
        /// shown and default(T) is returned. Other exceptions, such as a JSON parse error outside
        /// the job branch, propagate to the caller.
        /// </summary>
        private T Execute<T>(RestRequest request) where T : new()
        {
            Stopwatch stopWatch = new Stopwatch();

            try
            {
                // The three version strings are read by reflection before the request is built. A
                // failure in these lookups is not an ApplicationException, so it escapes this
                // method.
                string Revit_RestService = FindDllVersion();
                string Ribbon_RestService = FindribbonDllVersion();
                string ribboncommands_RestService = FindribboncommandsDllVersion();

                // A new client per call; no connection or cookie state is kept between requests.
                var client = new RestClient(_BaseUrl);

                // Adding headers to request.
                request.AddParameter("api-key", _secretKey, ParameterType.HttpHeader);
                // HTTP header names are case-insensitive, so this header and the lower-case
                // "revit-addin-version" used by the POST helpers reach the server as the same
                // header.
                request.AddParameter("Revit-addin-version", Revit_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribbon-version", Ribbon_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribboncommand-version", ribboncommands_RestService, ParameterType.HttpHeader);

                // The stopwatch measures only the network round trip, from execute to response.
                stopWatch.Start();
                var response = client.Execute(request);
                stopWatch.Stop();

                string log = $"ResponseUri: {response.ResponseUri}\nAttempts: {request.Attempts}\nStatus: {response.ResponseStatus}\nDone in: {stopWatch.Elapsed:mm\\:ss\\.ff}";

                // Checked before any body handling so that a request that never produced an HTTP
                // response is reported once, with the full RestSharp details written to the log
                // first.
                if (IsTransportError(response))
                {
                    SaveRestErrorToLog($"Error getting data. Please check username and apikey.", response);


                    throw new ApplicationException($"Error getting data. Please check username and apikey.", response.ErrorException);
                }
                else if (response.Content?.Length > 0)//statuscode 200
                {
                    // Job-status responses get their own handling. GetJobStatus paths contain
                    // "/model/revit/job" and so take this branch, while GetJobStatusCheck paths
                    // ("/model/<id>") do not.
                    if (response.ResponseUri.AbsolutePath.Contains("/model/revit/job")) //check if uri is /model/revit/job and return the jobstatus
                    {

                        try
                        {
                            string status = string.Empty;
                            // The status is read only when the content type is exactly
                            // "application/json"; any other value leaves status empty, which sends
                            // the flow into the not-success branch.
                            if (response.ContentType == "application/json")
                            {
                                JObject jObject = JObject.Parse(response.Content);
                                status = jObject.SelectToken("status").ToString();
                            }


                            // Any status other than "success", including a missing one, is treated
                            // as unfinished or failed. A gateway timeout is logged here, but the
                            // body is still returned to the caller.
                            if (status != "success") //if status is not success send output to log
                            {
                                if (response.StatusCode == HttpStatusCode.GatewayTimeout)
                                    SaveToLog(string.Format("StatusCode: {0}, Error: {1}", response.StatusCode, response.ErrorMessage));

                                // Empty JSON arrays are rewritten as empty objects before
                                // deserializing, so a body such as {"items":[]} becomes
                                // {"items":{}}. Non-JSON bodies yield default(T) instead.
                                string results = response.Content.Replace("[]", "{}");
                                if (response.ContentType == "application/json")
                                    return JsonConvert.DeserializeObject<T>(results);
                                else
                                    return default(T);


                            }
                            else if (status == "success") //if status is success return response
                            {

                                // A successful job status is deserialized from the unmodified
                                // body, without the array rewrite.
                                return JsonConvert.DeserializeObject<T>(response.Content);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Parsing problems
                            string message = ex.Message;
                            // Reached when the body is not valid JSON or has no "status" token,
                            // because SelectToken then returns null and ToString throws. The
                            // failure is logged with the HTTP status, a modal form is opened, and
                            // default(T) is returned instead of the exception surfacing.
                            SaveToLog(string.Format("StatusCode: {0}, Error: {1}", response.StatusCode, response.ErrorMessage));
                            ErrorMessageSaveToLog(); //open form to post data
                            return default(T);
                        }

                    }

                    // Keynote responses are not JSON. The raw bytes are turned into text and
                    // wrapped in a Keynote before being converted to T.
                    if (response.ResponseUri.AbsolutePath.Contains("/keynote"))//check if uri contains keynote and returns it
                    {
                        // The bytes are reinterpreted as UTF-16 code units at two bytes per char,
                        // so an 8-byte body becomes a 4-char string. The char array length is the
                        // byte count divided by sizeof(char).
                        char[] str = new char[response.RawBytes.Length / sizeof(char)];
                        Buffer.BlockCopy(response.RawBytes, 0, str, 0, response.RawBytes.Length);
                        string myContent = new string(str);

                        var keynote = new Keynote()
                        {
                            Content = myContent
                        };
                        // The round trip through JSON converts the Keynote into whatever T the
                        // caller asked for. With T = Keynote (as in GetKeynote) the result is an
                        // equivalent copy.
                        var jsonContent = JsonConvert.SerializeObject(keynote);
                        return JsonConvert.DeserializeObject<T>(jsonContent);
                    }

                    //Statuscode 404 Not found
                    if (response.StatusDescription == "Not Found")
                    {
                        // A 404 body is parsed as JSON here; a non-JSON body makes Parse throw a
                        // non-ApplicationException that leaves this method.
                        JObject jObject = JObject.Parse(response.Content);
                        string message = "Not Found";
                        if (jObject?.SelectToken("message")?.ToString()?.Length > 0)
                        {
                            // Only this exact server message is special-cased. It is logged and
                            // the call returns quietly with no error dialog. Any other 404 message
                            // continues to the status chain below and ends in the generic "Not
                            // Found" exception.
                            if (jObject.SelectToken("message").ToString() == "You do not have access to this project (line 992)")
                            {
                                message = "You do not have access to this project";
                                SaveToLog(message);
                                return JsonConvert.DeserializeObject<T>(String.Empty);
                            }

                            message = jObject?.SelectToken("message").ToString();
                            var x = new ApplicationException(message, response.ErrorException);
                        }
                    }

                    //Statuscode 401
                    if (response.StatusDescription == "Unauthorized")
                    {
                        // Username and/or password wrong in settings.
                        throw new ApplicationException($"Login failure. Please check API-key (see settings).", response.ErrorException);

                    }
                    else if (response.ErrorMessage == $"The remote name could not be resolved: '{client.Options.BaseUrl.Host}'" || response.StatusCode == 0)
                    {
                        // No internet connectivity - probably check internet connection before sending request
                        throw new ApplicationException($"Could not get data. Check internet connection", response.ErrorException);
                    }
                    else if (response.StatusDescription == "Internal Server Error")
                    {
                        //Error in sending data
                        throw new ApplicationException($"There was an error in the sent data", response.ErrorException);
                    }

                    //Status: Internal Server Error
                    else if (response.StatusDescription == "Internal Server Error")
                    {
                        throw new ApplicationException($"There was an error in the sent data", response.ErrorException);
                    }

                    //Statuscode 404 Not found
                    else if (response.StatusDescription == "Not Found")
                    {
                        // A 404 reaches this point when its message was empty or not the no-access
                        // text; the user sees this generic text rather than the server's message.
                        throw new ApplicationException($"There was an getting in the data from app. Check your settings.", response.ErrorException);
                    }
                    //Statuscode 503 Service Unavailable
                    else if (response.StatusDescription == "Service Temporarily Unavailable")
                    {
                        throw new ApplicationException($"The service is temporarily unavilable. Please try again in a little while.", response.ErrorException);
                    }

                    // Any other status with a body, for example a 403 or a 422, is deserialized
                    // straight into T. A body that does not fit T throws a Json.NET exception,
                    // which is not caught here.
                    return JsonConvert.DeserializeObject<T>(response?.Content);
                }
                else
                {
                    //Statuscode 401
                    if (response.StatusDescription == "Unauthorized")
                    {
                        // Username and/or password wrong in settings.
                        throw new ApplicationException($"Login failure. Please check API-key (see settings).", response.ErrorException);

                    }
                    else if (response.ErrorMessage == $"The remote name could not be resolved: '{client.Options.BaseUrl.Host}'" || response.StatusCode == 0)
                    {
                        // No internet connectivity - probably check internet connection before sending request
                        throw new ApplicationException($"Could not get data. Check internet connection", response.ErrorException);
                    }
                    else if (response.StatusDescription == "Internal Server Error")
                    {
                        //Error in sending data
                        throw new ApplicationException($"There was an error in the sent data", response.ErrorException);
                    }


                    // An empty body with any other status, such as a 204 or an empty 404, returns
                    // default(T) with no log entry or dialog.
                    return default(T);
                }
            }
            catch (ApplicationException ex) // For known exceptions
            {
                // The exception is logged with the add-in version and inner exception before the
                // user is shown only its message.
                SaveErrorToLog(ex);

                ShowError(ex.Message);
                return default(T);
            }
        }

        /// <summary>
        /// Opens the log form modally; the current request handling waits until the user closes it.
        /// </summary>
        private void ErrorMessageSaveToLog()
        {
            SavetologForm frm = new SavetologForm();
            frm.ShowDialog();
        }

        /// <summary>
        /// Reduced variant of Execute for the latest-version lookup. It sends only the api-key
        /// header, has no job or keynote handling, and treats an empty body as default(T) without
        /// checking the status. A non-empty body is deserialized into T unless it is a 404 carrying
        /// a message.
        /// </summary>
        private T ExecuteVersioninfo<T>(RestRequest request) where T : new()
        {
            Stopwatch stopWatch = new Stopwatch();

            try
            {

                // As in Execute, a fresh client is built on the stored base URL, so the resource
                // passed in must be relative to it.
                var client = new RestClient(_BaseUrl);

                // Adding headers to request.
                request.AddParameter("api-key", _secretKey, ParameterType.HttpHeader);

                stopWatch.Start();
                var response = client.Execute(request);
                stopWatch.Stop();

                string log = $"ResponseUri: {response.ResponseUri}\nAttempts: {request.Attempts}\nStatus: {response.ResponseStatus}\nDone in: {stopWatch.Elapsed:mm\\:ss\\.ff}";

                // The same transport-error rule as Execute applies, and it is logged in the same
                // format.
                if (IsTransportError(response))
                {
                    SaveRestErrorToLog($"Error getting data. Please check username and apikey.", response);


                    throw new ApplicationException($"Error getting data. Please check username and apikey.", response.ErrorException);
                }
                else if (response.Content?.Length > 0)//statuscode 200
                {
                    // A 404 with a message other than the no-access text is an error; one without a
                    // message falls through and its body is deserialized into T.
                    if (response.StatusDescription == "Not Found")
                    {
                        // Parsing the 404 body assumes JSON; a non-JSON body throws a Json.NET
                        // exception that is not caught by this method.
                        JObject jObject = JObject.Parse(response.Content);
                        string message = "Not Found";
                        if (jObject?.SelectToken("message")?.ToString()?.Length > 0)
                        {
                            // This compares against the same exact text as Execute, but the log
                            // line is prefixed "Autoupdate" so the two sources can be told apart
                            // in the log.
                            if (jObject.SelectToken("message").ToString() == "You do not have access to this project (line 992)")
                            {
                                message = "Autoupdate - You do not have access to this project";
                                SaveToLog(message);
                                return JsonConvert.DeserializeObject<T>(String.Empty);
                            }
                            message = jObject?.SelectToken("message").ToString();
                            throw new ApplicationException(message, response.ErrorException);
                        }
                    }



                    // A non-404 response with a body is deserialized whatever its status, so an
                    // error payload is mapped onto T as far as its fields match.
                    return JsonConvert.DeserializeObject<T>(response.Content);
                }
                else
                {
                    // An empty response, whatever its status, yields default(T), so callers must
                    // handle a null Versioninfo.
                    return default(T);
                }
            }
            catch (ApplicationException ex) // For known exceptions
            {
                SaveErrorToLog(ex);

                ShowError(ex.Message);
                return default(T);
            }
        }




        /// <summary>
        /// Fetches all projects from the v2 endpoint. A failure yields null after the error dialog,
        /// not an empty list.
        /// </summary>
        public List<Project_v2> GetProjects()
        {
            var request = new RestRequest() { Resource = "api/v2/projects" };
            return Execute<List<Project_v2>>(request);
        }
        /// <summary>
        /// The ID is appended to the path as given; a null ID produces "api/v2/projects/".
        /// </summary>
        public Project_v2 GetProjects(string ProjectID)
        {
            var request = new RestRequest() { Resource = "api/v2/projects/" + ProjectID };
            return Execute<Project_v2>(request);
        }

        /// <summary>
        /// Requests all component fields for one project.
        /// </summary>
        public Components_v2 GetComponents_v2(string ProjectID)
        {
            var request = new RestRequest() { Resource = "api/v2/projects/" + ProjectID + "/components" };
            return Execute<Components_v2>(request);
        }
        /// <summary>
        /// Restricts the returned fields when columns are given; for example ["name","code"] gives
        /// "...components?columns=name,code". A null or empty list sends the plain path.
        /// </summary>
        public Components_v2 GetComponents_v2(string ProjectID, List<string> Columns)
        {
            var request = new RestRequest() { Resource = "api/v2/projects/" + ProjectID + "/components" };
            if (Columns?.Count > 0)
                request.Resource = request.Resource + "?columns=" + String.Join(",", Columns.ToArray());
            return Execute<Components_v2>(request);
        }
        /// <summary>
        /// The path already opens the query string with "?ids=", so columns are appended with
        /// "&amp;". ComponentsID is inserted exactly as passed, including any commas it contains.
        /// </summary>
        public Components_v2 GetComponents_v2(string ProjectID, string ComponentsID, List<string> Columns)
        {
            var request = new RestRequest() { Resource = "api/v2/projects/" + ProjectID + "/components?ids=" + ComponentsID };
            if (Columns?.Count > 0)
                request.Resource = request.Resource + "&columns=" + String.Join(",", Columns.ToArray());
            return Execute<Components_v2>(request);
        }
        /// <summary>
        /// Uses the v1 hierarchical endpoint and expects a JSON array at the top level.
        /// </summary>
        public List<ComponentsHierarchical> GetComponentsHierarchical(string ProjectID)
        {
            var request = new RestRequest() { Resource = "api/v1/projects/" + ProjectID + "/components/hierarchical" };
            return Execute<List<ComponentsHierarchical>>(request);
        }
       /// <summary>
       /// v2 form of the hierarchical call; it returns a single object and accepts the same
       /// optional column filter as GetComponents_v2.
       /// </summary>
       public ComponentsHierarchical_v2 GetComponentsHierarchical_v2(string ProjectID, List<string> Columns)
        {
            var request = new RestRequest() { Resource = "api/v2/projects/" + ProjectID + "/components/hierarchical" };
            if (Columns?.Count > 0)
                request.Resource = request.Resource + "?columns=" + String.Join(",", Columns.ToArray());
            return Execute<ComponentsHierarchical_v2>(request);
        }

        /// <summary>
        /// Lists documents across all projects the key can see.
        /// </summary>
        public List<Document> GetDocuments()
        {
            var request = new RestRequest() { Resource = "api/v1/documents" };
            return Execute<List<Document>>(request);
        }

        /// <summary>
        /// Lists only the documents under the given project.
        /// </summary>
        public List<Document> GetDocuments(string ProjectID)
        {
            var request = new RestRequest() { Resource = "api/v1/projects/" + ProjectID + "/documents" };
            return Execute<List<Document>>(request);
        }

        /// <summary>
        /// Reads the paragraphs of one document through the v1 API.
        /// </summary>
        public List<Paragraph> GetParagraphs(string DocID)
        {
            var request = new RestRequest() { Resource = "api/v1/documents/" + DocID + "/paragraphs" };
            return Execute<List<Paragraph>>(request);
        }

        /// <summary>
        /// The path contains "/model/revit/job", so Execute applies its job-status handling: a
        /// non-success status still returns the parsed body, and an unparseable body returns null
        /// after opening the log form.
        /// </summary>
        public ModelRevitJobStatus GetJobStatus(string ProjectID, string JobID)
        {
            var request = new RestRequest() { Resource = "api/v2/projects/" + ProjectID + "/model/revit/job/" + JobID };
            return Execute<ModelRevitJobStatus>(request);
        }
        /// <summary>
        /// Adds updated_after as a default-type request parameter, which RestSharp places in the
        /// query string for a GET. A null value is sent as an empty string rather than being left
        /// out.
        /// </summary>
        public ModelRevitJobStatus GetJobStatus(string ProjectID, string JobID, string updated_after)
        {
            var request = new RestRequest() { Resource = "api/v2/projects/" + ProjectID + "/model/revit/job/" + JobID };
            request.AddParameter("updated_after", updated_after ?? "");
            return Execute<ModelRevitJobStatus>(request);
        }
        /// <summary>
        /// Checks a model by its unique ID. This path does not contain "/model/revit/job", so the
        /// general status chain in Execute applies instead.
        /// </summary>
        public ModelRevitJobStatusCheck GetJobStatusCheck(string ProjectID, string revit_unique_id)
        {
            var request = new RestRequest() { Resource = "api/v2/projects/" + ProjectID + "/model/" + revit_unique_id };
            return Execute<ModelRevitJobStatusCheck>(request);
        }
        public ModelRevitJobStatusCheck GetJobStatusCheck(string ProjectID, string revit_unique_id, string updated_after)
        {
            var request = new RestRequest() { Resource = "api/v2/projects/" + ProjectID + "/model/" + revit_unique_id };
            request.AddParameter("updated_after", updated_after ?? "");
            return Execute<ModelRevitJobStatusCheck>(request);
        }

        /// <summary>
        /// The path contains "/keynote", so Execute decodes the raw bytes as UTF-16 text and
        /// returns it in Keynote.Content.
        /// </summary>
        public Keynote GetKeynote(string ProjectID)
        {
            var request = new RestRequest() { Resource = "api/v2/projects/" + ProjectID + "/keynote" };
            return Execute<Keynote>(request);
        }
        /// <summary>
        /// The app name is appended to the query string as passed, and the call goes through
        /// ExecuteVersioninfo, so no version headers are sent.
        /// </summary>
        public Versioninfo GetVersioninfo(string app)
        {
            var request = new RestRequest() { Resource = "api/latestversion?app=" + app };
            return ExecuteVersioninfo<Versioninfo>(request);
        }

        /// <summary>
        /// Reads the extra fields of a project as a list; PutExtrafield writes one of them back by
        /// ID.
        /// </summary>
        public List<Extra_Fields> GetExtrafields(string ProjectID)
        {
            var request = new RestRequest() { Resource = "api/v2/projects/" + ProjectID + "/extrafields" };
            return Execute<List<Extra_Fields>>(request);
        }


        /// <summary>
        /// Adds a callback to the process-wide ServicePointManager that accepts a server
        /// certificate only when there are no SSL policy errors. Each call adds another delegate to
        /// that same callback, and the setting affects every connection in the process that
        /// consults it, not just this class.
        /// </summary>
        public void ServerCertificateValidation()
        {
            ServicePointManager.ServerCertificateValidationCallback +=
            new System.Net.Security.RemoteCertificateValidationCallback
            (
               (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None
            );
        }



        /// <summary>
        /// Probes the key by fetching the v1 project list. The result is false only for a 401, a
        /// failed name lookup or status 0, or a 500; every other outcome, including a 403 or 404,
        /// returns true. Each failure is logged twice: once as plain text here and again through
        /// SaveErrorToLog in the catch.
        /// </summary>
        public Boolean CheckLogin()
        {
            var request = new RestRequest() { Resource = "api/v1/projects" };
            try
            {
                string Revit_RestService = FindDllVersion();
                string Ribbon_RestService = FindribbonDllVersion();
                string ribboncommands_RestService = FindribboncommandsDllVersion();

                var client = new RestClient(_BaseUrl);

                // Adding headers to request.
                request.AddParameter("api-key", _secretKey, ParameterType.HttpHeader);
                request.AddParameter("Revit-addin-version", Revit_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribbon-version", Ribbon_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribboncommand-version", ribboncommands_RestService, ParameterType.HttpHeader);

                var response = client.Execute(request);
                //Statuscode 401
                if (response.StatusDescription == "Unauthorized")
                {
                    SaveToLog("Login failure. Please check API-key (see settings).");
                    throw new ApplicationException($"Login failure. Please check API-key (see settings).", response.ErrorException);

                }
                else if (response.ErrorMessage == $"The remote name could not be resolved: '{client.Options.BaseUrl.Host}'" || response.StatusCode == 0)
                {
                    // No internet connectivity - probably check internet connection before sending request
                    SaveToLog("Could not get data. Check internet connection");
                    throw new ApplicationException($"Could not get data. Check internet connection", response.ErrorException);
                }
                //Status: Internal Server Error
                else if (response.StatusDescription == "Internal Server Error")
                {
                    SaveToLog("There was an error in the sent data");
                    throw new ApplicationException($"There was an error in the sent data", response.ErrorException);
                }

                // Reaching here means none of the three failure statuses matched, not that the
                // response was 200.
                return true;

            }
            catch (ApplicationException ex) // For known exceptions
            {
                SaveErrorToLog(ex);

                ShowError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the RestSharp status fields into one log entry. Any exception while formatting or
        /// writing is swallowed, so logging never replaces the error being reported.
        /// </summary>
        private void SaveRestErrorToLog(string message, RestResponse response)
        {
            try
            {
                string exceptionsText = string.Format(
                    "REST ERROR\nMessage: {0}\nStatusCode: {1}\nStatusDescription: {2}\nErrorMessage: {3}\nResponseStatus: {4}\nResponseUri: {5}",
                    message, response.StatusCode, response.StatusDescription, response.ErrorMessage,
                    response.ResponseStatus, response.ResponseUri);

                SaveToLog(exceptionsText);

            }
            catch (Exception e)
            {

            }
        }



        /// <summary>
        /// Logs an ApplicationException with this assembly's version and the inner exception text.
        /// Like SaveRestErrorToLog, it swallows its own failures.
        /// </summary>
        private void SaveErrorToLog(ApplicationException exc)
        {
            try
            {
                var RestServiceVersion = FindRestServiceDllVersion();

                string exceptionsText = string.Format(
                    "ApplicationException\nMessage: {0}\nRestServiceVersion: {1}\nException: {2}",
                    exc.Message, RestServiceVersion, exc.InnerException);

                SaveToLog(exceptionsText);

            }
            catch (Exception e)
            {

            }
        }




        /// <summary>
        /// Appends a timestamped line to "&lt;Windows user name&gt;.log" inside a "Resources"
        /// folder next to this assembly, creating the folder if needed. Write failures go only to
        /// the console.
        /// </summary>
        private void SaveToLog(string text)
        {
            var user = Environment.UserName;
            // Location is empty when the assembly was loaded without a file path, so the folder is
            // then taken from AssembliesTools instead.
            var assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            if (String.IsNullOrWhiteSpace(assemblyLocation))
            {
                assemblyLocation = AssembliesTools.GetAssemblyFolder();

            }
            var dllPath = assemblyLocation;
            // Location is a file path, so its directory is used. The value from GetAssemblyFolder
            // is already a folder, fails this check, and is used as it stands.
            if (System.IO.File.Exists(dllPath))
            {
                dllPath = System.IO.Path.GetDirectoryName(dllPath);
            }
            var filepath = System.IO.Path.Combine(dllPath, "Resources");
            // One log file per Windows user, for example "jdoe.log", so users sharing a machine do
            // not write into each other's file.
            var logfile = string.Format("{0}.log", user);
            try
            {
                if (!System.IO.Directory.Exists(filepath))
                    System.IO.Directory.CreateDirectory(filepath);
                using (
                    System.IO.StreamWriter sw =
                        System.IO.File.AppendText(System.IO.Path.Combine(filepath, logfile)))
                {
                    // DateTime.Now.ToString() uses the current culture's format, so timestamps
                    // differ between machines with different regional settings.
                    sw.WriteLine(string.Format("[{0}] {1}",DateTime.Now.ToString(), text));
                    sw.Dispose();
                    sw.Close();
                }

            }
            catch (Exception exception)
            {
                // The console is the only fallback, and inside a host application it is usually
                // not visible.
                Console.Write(exception.Message);

            }
        }

        /// <summary>
        /// Creates a document through the v1 API. The title goes in the query string and the other
        /// fields are sent as request parameters, with nulls replaced by empty strings. On success
        /// it shows the response body as the new ID and closes the active WinForms form, so it
        /// expects to be called while a form is active. Errors are logged and shown, and the form
        /// stays open.
        /// </summary>
        public void PostDocument(Document Doc)
        {
            try
            {
                string Revit_RestService = FindDllVersion();
                string Ribbon_RestService = FindribbonDllVersion();
                string ribboncommands_RestService = FindribboncommandsDllVersion();

                // Create client
                var client = new RestClient(_BaseUrl + "api/v1");

                // Create request
                var request = new RestRequest("document?title=" + Doc.Title, Method.Post);

                // A null field is sent as an empty string rather than omitted, so the server
                // always receives all five keys.
                request.AddParameter("template_type", Doc.Template_type ?? "");
                request.AddParameter("project_id", Doc.Project_id ?? "");
                request.AddParameter("header", Doc.Header ?? "");
                request.AddParameter("footer_left", Doc.Footer_left ?? "");
                request.AddParameter("footer_right", Doc.Footer_right ?? "");

                // RequestFormat only affects bodies added as objects; the plain parameters above
                // are not turned into JSON by it.
                request.RequestFormat = RestSharp.DataFormat.Json;

                request.AddParameter("api-key", this._secretKey, ParameterType.HttpHeader);
                request.AddParameter("Revit-addin-version", Revit_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribbon-version", Ribbon_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribboncommand-version", ribboncommands_RestService, ParameterType.HttpHeader);

                // execute the request

                var response = client.Execute(request);

                // The host is captured so that the name-resolution message from RestSharp can be
                // matched exactly below.
                string BaseUrl = client.Options.BaseUrl.Host;

                //Statuscode 401
                if (response.StatusDescription == "Unauthorized")
                {
                    throw new ApplicationException($"Login failure. Please check API-key (see settings).", response.ErrorException);

                }
                else if (response.ErrorMessage == $"The remote name could not be resolved: '{BaseUrl}'" || response.StatusCode == 0)
                {
                    // No internet connectivity - probably check internet connection before sending request
                    throw new ApplicationException($"Could not get data. Check internet connection", response.ErrorException);
                }
                //Status: Internal Server Error
                else if (response.StatusDescription == "Internal Server Error")
                {
                    throw new ApplicationException($"There was an error in the sent data", response.ErrorException);
                }

                // The whole response body is shown as the ID, and whatever the server returned is
                // displayed as it stands.
                System.Windows.MessageBox.Show("You have created a document with the following ID: " + response.Content);
                Form.ActiveForm.Close();

            }
            catch (ApplicationException ex) // For known exceptions
            {
                SaveErrorToLog(ex);

                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Creates a paragraph in the given document. It follows the same flow as PostDocument:
        /// title in the query, body as a parameter, ID shown and the active form closed on success.
        /// </summary>
        public void PostParagraph(Paragraph Par, string DocID)
        {
            try
            {
                string Revit_RestService = FindDllVersion();
                string Ribbon_RestService = FindribbonDllVersion();
                string ribboncommands_RestService = FindribboncommandsDllVersion();

                // Create client
                var client = new RestClient(_BaseUrl + "api/v1");

                // Create request
                var request = new RestRequest("paragraph/" + DocID + "?title=" + Par.Title, Method.Post);

                // A null body is sent as an empty string.
                request.AddParameter("body", Par.Body ?? "");

                request.RequestFormat = RestSharp.DataFormat.Json;

                request.AddParameter("api-key", this._secretKey, ParameterType.HttpHeader);
                request.AddParameter("Revit-addin-version", Revit_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribbon-version", Ribbon_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribboncommand-version", ribboncommands_RestService, ParameterType.HttpHeader);

                // execute the request

                var response = client.Execute(request);

                //Statuscode 401
                if (response.StatusDescription == "Unauthorized")
                {
                    throw new ApplicationException($"Login failure. Please check API-key (see settings).", response.ErrorException);

                }
                else if (response.ErrorMessage == $"The remote name could not be resolved: '{client.Options.BaseUrl.Host}'" || response.StatusCode == 0)
                {
                    // No internet connectivity - probably check internet connection before sending request
                    throw new ApplicationException($"Could not get data. Check internet connection", response.ErrorException);
                }
                //Status: Internal Server Error
                else if (response.StatusDescription == "Internal Server Error")
                {
                    throw new ApplicationException($"There was an error in the sent data", response.ErrorException);
                }

                System.Windows.MessageBox.Show("You have created a paragraph with the following ID: " + response.Content);
                Form.ActiveForm.Close();

            }
            catch (ApplicationException ex) // For known exceptions
            {
                SaveErrorToLog(ex);

                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Posts a schedule to the v2 project endpoint and returns the raw response text, or null
        /// after a handled error. A server body containing "JSON decode failed" is checked first,
        /// so it is reported even when the status would also match one of the later branches.
        /// </summary>
        public string PostSchedule(Schedule Sch, string ProjectID)
        {
            string content = null;
            try
            {
                string Revit_RestService = FindDllVersion();
                string Ribbon_RestService = FindribbonDllVersion();
                string ribboncommands_RestService = FindribboncommandsDllVersion();
                // Create client
                var client = new RestClient(_BaseUrl + "api/v2");

                var jsonResolver = new DefaultContractResolver() { NamingStrategy = new SnakeCaseNamingStrategy() };

                // Create request
                var request = new RestRequest("projects/" + ProjectID + "/schedule", Method.Post);
                // Asks the server for JSON so that error bodies can be searched for the
                // decode-failure text.
                request.AddHeader("Accept", "application/json");

                request.AddParameter("api-key", this._secretKey, ParameterType.HttpHeader);
                request.AddParameter("revit-addin-version", Revit_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribbon-version", Ribbon_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribboncommand-version", ribboncommands_RestService, ParameterType.HttpHeader);

                request.AddParameter("name", Sch.Name ?? "");
                request.AddParameter("revit_id", Sch.Revit_id ?? "");
                request.AddParameter("revit_unique_id", Sch.RevitUniqueId ?? "");
                request.AddParameter("project_id", Sch.Project_id ?? "");

                request.AddParameter("json_array", Sch.Json_array);

                request.RequestFormat = RestSharp.DataFormat.Json;

                // execute the request

                var response = client.Execute(request);


                // The "== true" comparison treats a null Content as false instead of throwing.
                if (response.Content?.Contains("JSON decode failed") == true)
                {
                    throw new ApplicationException("JSON decode failed", response.ErrorException);
                }
                //Statuscode 401
                else if (response.StatusDescription == "Unauthorized")
                {
                    throw new ApplicationException($"Login failure. Please check API-key (see settings).", response.ErrorException);
                }
                else if (response.ErrorMessage == $"The remote name could not be resolved: '{client.Options.BaseUrl.Host}'" || response.StatusCode == 0)
                {
                    // No internet connectivity - probably check internet connection before sending request
                    throw new ApplicationException($"Could not get data. Check internet connection", response.ErrorException);
                }
                //Status: Internal Server Error
                else if (response.StatusDescription == "Internal Server Error")
                {
                    throw new ApplicationException($"There was an error in the sent data", response.ErrorException);
                }
                // Content is assigned only after every check has passed; a handled error leaves it
                // null.
                content = response.Content;
            }
            catch (ApplicationException ex) // For known exceptions
            {
                SaveErrorToLog(ex);

                ShowError(ex.Message);
            }
            return content;
        }

        /// <summary>
        /// Posts quantity data for a project through the v1 "quantities" endpoint. It has the same
        /// error order and return rules as PostSchedule.
        /// </summary>
        public string PostComponent(Component Com)
        {
            string content = null;
            try
            {
                string Revit_RestService = FindDllVersion();
                string Ribbon_RestService = FindribbonDllVersion();
                string ribboncommands_RestService = FindribboncommandsDllVersion();
                // Create client
                var client = new RestClient(_BaseUrl + "api/v1");

                // Create request
                var request = new RestRequest("quantities", Method.Post);

                // Both fields fall back to empty strings, so a missing json_array still sends the
                // key with no value.
                request.AddParameter("project_id", Com.Project_id ?? "");
                request.AddParameter("json_array", Com.Json_array ?? "");

                request.RequestFormat = RestSharp.DataFormat.Json;

                request.AddParameter("api-key", this._secretKey, ParameterType.HttpHeader);
                request.AddParameter("revit-addin-version", Revit_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribbon-version", Ribbon_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribboncommand-version", ribboncommands_RestService, ParameterType.HttpHeader);

                // execute the request

                var response = client.Execute(request);


                if (response.Content?.Contains("JSON decode failed") == true)
                {
                    throw new ApplicationException("JSON decode failed", response.ErrorException);
                }
                //Statuscode 401
                else if (response.StatusDescription == "Unauthorized")
                {
                    throw new ApplicationException($"Login failure. Please check API-key (see settings).", response.ErrorException);
                }
                else if (response.ErrorMessage == $"The remote name could not be resolved: '{client.Options.BaseUrl.Host}'" || response.StatusCode == 0)
                {
                    // No internet connectivity - probably check internet connection before sending request
                    throw new ApplicationException($"Could not get data. Check internet connection", response.ErrorException);
                }
                //Status: Internal Server Error
                else if (response.StatusDescription == "Internal Server Error")
                {
                    throw new ApplicationException($"There was an error in the sent data", response.ErrorException);
                }
                content = response.Content;
            }
            catch (ApplicationException ex) // For known exceptions
            {
                SaveErrorToLog(ex);

                ShowError(ex.Message);
            }
            return content;
        }

        private static string FindDllVersion()
        {

            var draveRioRevitToolsAssembly = AssembliesTools.GetAssembly_DraveRioRevitTools();

            // The type is looked up by its full name in the tools assembly and read by reflection,
            // which avoids a compile-time dependency on that member.
            Type type = draveRioRevitToolsAssembly.GetType("DraveRio.RevitTools.Application");
            string version_Revit = type?.GetField("m_RevitVersion")?.GetValue(null).ToString();
            var Version = $"{draveRioRevitToolsAssembly.GetName().Version.ToString()}_{version_Revit}";

            return Version;
        }

        /// <summary>
        /// Returns this assembly's version, or "unknown" when it cannot be read. It is used only in
        /// error logs, so it never throws.
        /// </summary>
        private static string FindRestServiceDllVersion()
        {

            try
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                Version version = assembly.GetName().Version;
                return version != null ? version.ToString() : "unknown";
            }
            catch
            {
                return "unknown";

            }


        }


        /// <summary>
        /// Returns the ribbon assembly's version as a dotted string; it is sent as the
        /// "revit-ribbon-version" header.
        /// </summary>
        private static string FindribbonDllVersion()
        {
            var assembly = AssembliesTools.GetAssembly_DraveRioRevitToolsRibbon();

            Version Version = assembly.GetName().Version;
            return Version.ToString();
        }


        /// <summary>
        /// Returns the version of the ribbon-commands assembly for the
        /// "revit-ribboncommand-version" header.
        /// </summary>
        private static string FindribboncommandsDllVersion()
        {
            var assembly = AssembliesTools.GetAssembly_DraveRioRevitToolsRibbonCommands();

            Version Version = assembly.GetName().Version;
            return Version.ToString();
        }







        /// <summary>
        /// Public passthrough to AssembliesTools.GetAssemblyFolder for callers outside this class.
        /// </summary>
        public static string FindAssmblyFolder()
        {
            var dllPath = AssembliesTools.GetAssemblyFolder();
            return dllPath;
        }

        /// <summary>
        /// Uploads model instance data. The object is serialized to indented snake_case JSON,
        /// gzip-compressed and posted as the raw body. Optional headers request a full sync (dirty)
        /// or carry the settings and link type strings when they are non-empty. It returns the
        /// response text, or null after a handled error. Unlike the other posts, a 502 Bad Gateway
        /// is also reported as a connectivity failure.
        /// </summary>
        public string PostInstanceComponents(string ProjectID, InstanceComponents Ins, bool dirty, string settings, string linktype)
        {
            string content = null;
            Stopwatch stopWatch = new Stopwatch();

            try
            {
                string Revit_RestService = FindDllVersion();
                string Ribbon_RestService = FindribbonDllVersion();
                string ribboncommands_RestService = FindribboncommandsDllVersion();
                // Create client
                var client = new RestClient(_BaseUrl + "api/v2");

                // The result of this first, default-named serialization and its parse is replaced
                // below; only the snake_case output is sent.
                var jsonString = JsonConvert.SerializeObject(Ins);

                // Parse JSON string to JToken
                var jobj = JToken.Parse(jsonString);


                var jsonResolver = new DefaultContractResolver() { NamingStrategy = new SnakeCaseNamingStrategy() };
                // Assigning the string to a JToken wraps it as a JValue, whose ToString returns
                // the JSON text unchanged. A property named ProjectId, for example, is written as
                // "project_id".
                jobj = JsonConvert.SerializeObject(Ins, new JsonSerializerSettings
                {
                    ContractResolver = jsonResolver,
                    Formatting = Formatting.Indented
                });

                string jsonString2 = jobj.ToString();

                // Create request
                var request = new RestRequest("projects/" + ProjectID + "/model/revit", Method.Post);
                request.AddHeader("Accept", "application/json");
                request.AddHeader("Content-Type", "application/json");


                request.RequestFormat = RestSharp.DataFormat.Json;
                request.AddHeader("Content-Encoding", "gzip");




                request.AddParameter("api-key", this._secretKey, ParameterType.HttpHeader);
                request.AddParameter("revit-addin-version", Revit_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribbon-version", Ribbon_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribboncommand-version", ribboncommands_RestService, ParameterType.HttpHeader);
                // The extra header is added only when dirty is true; otherwise it is omitted
                // rather than sent as "false".
                if (dirty)
                {
                    request.AddParameter("activate-full-sync", "true", ParameterType.HttpHeader);
                }

                // A null or empty settings string leaves out the header, and the same rule applies
                // to linktype below.
                if (settings?.Length > 0)
                {
                    request.AddParameter("nbsoverride", settings, ParameterType.HttpHeader);
                }

                if (linktype?.Length > 0)
                {
                    request.AddParameter("nbslinktype", linktype, ParameterType.HttpHeader);
                }

                //Compress to Gzip
                MemoryStream target = new MemoryStream();
                // Both using blocks must close before ToArray, because disposing the writer and
                // the GZipStream flushes the last compressed block and the gzip trailer. Reading
                // the MemoryStream earlier would give a truncated archive. ToArray still works
                // after the stream is closed.
                using (GZipStream zip = new GZipStream(target, CompressionMode.Compress))
                {
                    using (StreamWriter writer = new StreamWriter(zip))
                        writer.Write(jsonString2);
                }
                // The compressed bytes become the whole request body, labelled with the
                // "application/x-gzip" content type.
                var bytes = target.ToArray();
                request.AddParameter("application/x-gzip", bytes, ParameterType.RequestBody);

                stopWatch.Start();
                // execute the request
                var response = client.Execute(request);
                stopWatch.Stop();

                var log = $"ResponseUri: {response.ResponseUri}\nAttempts: {request.Attempts}\nStatus: {response.ResponseStatus}\nDone in: {stopWatch.Elapsed:mm\\:ss\\.ff}";

                // The decode-failure text is checked before any status, so it is reported even on
                // a 401 or 500 body that contains it.
                if (response.Content?.Contains("JSON decode failed") == true)
                {
                    throw new ApplicationException("JSON decode failed", response.ErrorException);
                }
                //Statuscode 401
                else if (response.StatusDescription == "Unauthorized")
                {
                    throw new ApplicationException($"Login failure. Please check API-key (see settings).", response.ErrorException);
                }
                else if (response.ErrorMessage == $"The remote name could not be resolved: '{client.Options.BaseUrl.Host}'" || response.StatusCode == 0)
                {
                    // No internet connectivity - probably check internet connection before sending request
                    throw new ApplicationException($"Could not get data. Check internet connection", response.ErrorException);
                }
                else if (response.StatusCode == HttpStatusCode.BadGateway)
                {
                    // No internet connectivity - probably check internet connection before sending request
                    throw new ApplicationException($"Could not get data. Check internet connection", response.ErrorException);
                }
                //Status: Internal Server Error
                else if (response.StatusDescription == "Internal Server Error")
                {
                    throw new ApplicationException($"There was an error in the sent data", response.ErrorException);
                }
                content = response.Content;
            }
            catch (ApplicationException ex) // For known exceptions
            {
                SaveErrorToLog(ex);

                ShowError(ex.Message);
            }

            return content;
        }


        /// <summary>
        /// Second upload overload. It serializes and compresses the same way, but sends no
        /// full-sync, settings or link-type headers and adds an updated_after parameter instead. It
        /// does not treat 502 as a connectivity error, so a 502 response body is returned as
        /// content.
        /// </summary>
        public string PostInstanceComponents(string ProjectID, InstanceComponents Ins, string updated_after)
        {
            string content = null;
            Stopwatch stopWatch = new Stopwatch();
            try
            {
                string Revit_RestService = FindDllVersion();
                string Ribbon_RestService = FindribbonDllVersion();
                string ribboncommands_RestService = FindribboncommandsDllVersion();

                // Create client
                var client = new RestClient(_BaseUrl + "api/v2");

                // As in the other overload, only the snake_case serialization further down reaches
                // the request body.
                var jsonString = JsonConvert.SerializeObject(Ins);

                // Parse JSON string to JToken
                var jobj = JToken.Parse(jsonString);


                var jsonResolver = new DefaultContractResolver() { NamingStrategy = new SnakeCaseNamingStrategy() };
                jobj = JsonConvert.SerializeObject(Ins, new JsonSerializerSettings
                {
                    ContractResolver = jsonResolver,
                    Formatting = Formatting.Indented
                });

                string jsonString2 = jobj.ToString();


                // Create request
                var request = new RestRequest("projects/" + ProjectID + "/model/revit", Method.Post);
                request.AddHeader("Accept", "application/json");
                request.AddHeader("Content-Type", "application/json");

                request.RequestFormat = RestSharp.DataFormat.Json;
                request.AddHeader("Content-Encoding", "gzip");


                request.AddParameter("api-key", this._secretKey, ParameterType.HttpHeader);
                request.AddParameter("revit-addin-version", Revit_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribbon-version", Ribbon_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribboncommand-version", ribboncommands_RestService, ParameterType.HttpHeader);

                //Compress to Gzip
                MemoryStream target = new MemoryStream();
                using (GZipStream zip = new GZipStream(target, CompressionMode.Compress))
                {
                    using (StreamWriter writer = new StreamWriter(zip))
                        writer.Write(jsonString2);
                }
                var bytes = target.ToArray();
                request.AddParameter("application/x-gzip", bytes, ParameterType.RequestBody);

                // A null updated_after is sent as an empty string. Because the body is already set
                // from raw bytes, this parameter does not become part of the body.
                request.AddParameter("updated_after", updated_after ?? "");

                request.RequestFormat = RestSharp.DataFormat.Json;

                stopWatch.Start();
                // execute the request
                var response = client.Execute(request);
                stopWatch.Stop();

                string log = $"ResponseUri: {response.ResponseUri}\nAttempts: {request.Attempts}\nStatus: {response.ResponseStatus}\nDone in: {stopWatch.Elapsed:mm\\:ss\\.ff}";


                if (response.Content?.Contains("JSON decode failed") == true)
                {
                    throw new ApplicationException("JSON decode failed", response.ErrorException);
                }
                //Statuscode 401
                else if (response.StatusDescription == "Unauthorized")
                {
                    throw new ApplicationException($"Login failure. Please check API-key (see settings).", response.ErrorException);
                }
                else if (response.ErrorMessage == $"The remote name could not be resolved: '{client.Options.BaseUrl.Host}'" || response.StatusCode == 0)
                {
                    // No internet connectivity - probably check internet connection before sending request
                    throw new ApplicationException($"Could not get data. Check internet connection", response.ErrorException);
                }
                //Status: Internal Server Error
                else if (response.StatusDescription == "Internal Server Error")
                {
                    throw new ApplicationException($"There was an error in the sent data", response.ErrorException);
                }
                content = response.Content;
            }
            catch (ApplicationException ex) // For known exceptions
            {
                SaveErrorToLog(ex);

                ShowError(ex.Message);
            }

            return content;
        }

        /// <summary>
        /// Creates one component in a project through the v1 API from its form fields and returns
        /// the raw response text, or null after a handled error.
        /// </summary>
        public string PostNewComponent(string ProjectID, Component Com)
        {
            string content = null;
            try
            {
                string Revit_RestService = FindDllVersion();
                string Ribbon_RestService = FindribbonDllVersion();
                string ribboncommands_RestService = FindribboncommandsDllVersion();
                // Create client
                var client = new RestClient(_BaseUrl + "api/v1");

                // Create request
                var request = new RestRequest($"projects/{ProjectID}/component", Method.Post);

                // Every field falls back to an empty string, so the server receives all seven keys
                // even when the Component is only partly filled.
                request.AddParameter("name", Com.Name ?? "");
                request.AddParameter("structure", Com.Structure ?? "");
                request.AddParameter("classificationcode", Com.Classificationcode ?? "");
                request.AddParameter("discipline_id", Com.Discipline_id ?? "");
                request.AddParameter("measure_id", Com.Measure_id ?? "");
                request.AddParameter("active", Com.Active ?? "");
                request.AddParameter("description", Com.Description ?? "");

                request.RequestFormat = RestSharp.DataFormat.Json;

                request.AddParameter("api-key", this._secretKey, ParameterType.HttpHeader);
                request.AddParameter("Revit-addin-version", Revit_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribbon-version", Ribbon_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribboncommand-version", ribboncommands_RestService, ParameterType.HttpHeader);


                // execute the request
                var response = client.Execute(request);
                //Statuscode 401
                if (response.StatusDescription == "Unauthorized")
                {
                    throw new ApplicationException($"Login failure. Please check API-key (see settings).", response.ErrorException);

                }
                else if (response.ErrorMessage == $"The remote name could not be resolved: '{client.Options.BaseUrl.Host}'" || response.StatusCode == 0)
                {
                    // No internet connectivity - probably check internet connection before sending request
                    throw new ApplicationException($"Could not get data. Check internet connection", response.ErrorException);
                }
                //Status: Internal Server Error
                else if (response.StatusDescription == "Internal Server Error")
                {
                    throw new ApplicationException($"There was an error in the sent data", response.ErrorException);
                }

                content = response.Content;

            }
            catch (ApplicationException ex) // For known exceptions
            {
                SaveErrorToLog(ex);

                ShowError(ex.Message);
            }

            return content;
        }



        /// <summary>
        /// Updates a single extra field with a PUT to the v2
        /// "project/&lt;id&gt;/extrafield/&lt;id&gt;" path; note the singular "project", unlike the
        /// GET path. It returns the response text, or null after a handled error.
        /// </summary>
        public string PutExtrafield(string ProjectID, string ExtrafieldID, string value)
        {
            string content = null;
            try
            {
                string Revit_RestService = FindDllVersion();
                string Ribbon_RestService = FindribbonDllVersion();
                string ribboncommands_RestService = FindribboncommandsDllVersion();
                // Create client
                var client = new RestClient(_BaseUrl + "api/v2");
  

                // Create request
                var request = new RestRequest($"project/{ProjectID}/extrafield/{ExtrafieldID}", Method.Put);
                // The form-urlencoded content type makes the revit_parameter value go in the body
                // as a form field rather than as JSON.
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

                request.AddParameter("api-key", this._secretKey, ParameterType.HttpHeader);
                request.AddParameter("Revit-addin-version", Revit_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribbon-version", Ribbon_RestService, ParameterType.HttpHeader);
                request.AddParameter("revit-ribboncommand-version", ribboncommands_RestService, ParameterType.HttpHeader);

                // The value is added as passed; this method does not replace null here with an
                // empty string.
                request.AddParameter("revit_parameter", value);


                // execute the request
                var response = client.Execute(request);

                //Statuscode 401
                if (response.StatusDescription == "Unauthorized")
                {
                    throw new ApplicationException($"Login failure. Please check API-key (see settings).", response.ErrorException);

                }
                else if (response.ErrorMessage == $"The remote name could not be resolved: '{client.Options.BaseUrl.Host}'" || response.StatusCode == 0)
                {
                    // No internet connectivity - probably check internet connection before sending request
                    throw new ApplicationException($"Could not get data. Check internet connection", response.ErrorException);
                }
                //Status: Internal Server Error
                else if (response.StatusDescription == "Internal Server Error")
                {
                    throw new ApplicationException($"There was an error in the sent data", response.ErrorException);
                }

                content = response.Content;

            }
            catch (ApplicationException ex) // For known exceptions
            {
                SaveErrorToLog(ex);

                ShowError(ex.Message);
            }

            return content;
        }




    }


}
