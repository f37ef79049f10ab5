// Stand-in for IIS, for local runs and tests only (see Program.cs). This file bridges what Mono's
// WCF lacks for a webHttp endpoint, in the way .NET's WCF behaves, and nothing more:
//  - Mono's UriTemplate never matches a path segment holding several variables ("X/A={A},B={B}"),
//    so operations are selected and their URI variables bound here (the rules of .NET's UriTemplate:
//    literal segments ignore case, the literals inside a compound segment don't, values are not empty;
//    no match is 404, a match for another method 405);
//  - Mono's formatter reads WebGet/WebInvoke from the contract's method, not the implementation's,
//    so the declared method, body style and formats are taken from the operation's behaviours
//    (where WCF puts the implementation's attributes) and bodies are read and written here with
//    DataContractJsonSerializer (Bare: the object itself; Wrapped: {"<Op>Result": ...});
//  - a parameter of type Stream gets the raw request body;
//  - Mono's encoder ends the whole process on an empty or broken JSON body, and on any exception
//    leaving a formatter: bodies come in raw and are parsed here, and a request that can't be read
//    gets .NET's answer (400 and its "Request Error" page, also for an exception in an operation);
//  - HttpContext.Current is null in a Mono operation, so HostingEnvironment.MapPath("~/...") gave null:
//    each operation runs with an HttpContext of this application (virtual "/" = the site folder);
//  - Mono gives the client's address (RemoteEndpointMessageProperty) to POST and PUT only, and
//    writes "200" with no reason phrase.
// WCF itself (channels, dispatch, OperationContext, WebOperationContext, message properties) is Mono's.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Xml;

namespace Host
{
    public static class WebBridge
    {
        /// <summary>Swaps the endpoint's &lt;webHttp/&gt; behaviour for the bridged one, keeping its settings.</summary>
        public static void Apply(ServiceEndpoint endpoint)
        {
            var web = endpoint.Behaviors.Find<WebHttpBehavior>();
            if (web == null || web is Behavior) return;
            endpoint.Behaviors.Remove(web);
            endpoint.Behaviors.Add(new Behavior(web));
            var binding = endpoint.Binding as WebHttpBinding;
            if (binding == null) return;
            binding.ContentTypeMapper = new RawBodies();
            binding.HostNameComparisonMode = HostNameComparisonMode.Exact; // listen on 127.0.0.1 only, not on every address

        }

        /// <summary>
        /// Mono's encoder parses a JSON or XML body before any operation is chosen, and an empty or broken
        /// one then ends the host process; so every body comes in raw and the Formatter parses it.
        /// </summary>
        class RawBodies : WebContentTypeMapper
        {
            public override WebContentFormat GetMessageFormatForContentType(string contentType) { return WebContentFormat.Raw; }
        }

        class Behavior : WebHttpBehavior
        {
            public Behavior(WebHttpBehavior from)
            {
                DefaultBodyStyle = from.DefaultBodyStyle;
                DefaultOutgoingRequestFormat = from.DefaultOutgoingRequestFormat;
                DefaultOutgoingResponseFormat = from.DefaultOutgoingResponseFormat;
                AutomaticFormatSelectionEnabled = from.AutomaticFormatSelectionEnabled;
                FaultExceptionEnabled = from.FaultExceptionEnabled;
                HelpEnabled = from.HelpEnabled;
            }

            public override void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher dispatcher)
            {
                base.ApplyDispatchBehavior(endpoint, dispatcher);
                dispatcher.DispatchRuntime.UnhandledDispatchOperation.Invoker = new NotFound();
                dispatcher.ChannelDispatcher.ErrorHandlers.Add(new Errors());
                foreach (DispatchOperation op in dispatcher.DispatchRuntime.Operations)
                {
                    op.CallContextInitializers.Add(new AspNetContext());
                    op.Invoker = new Guard(op.Invoker);
                }
            }

            protected override WebHttpDispatchOperationSelector GetOperationSelector(ServiceEndpoint endpoint)
            {
                return new Selector(endpoint.Contract.Operations.Select(od => new Op(od, this)).ToList(), endpoint.Address.Uri);
            }

            protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription od, ServiceEndpoint endpoint)
            {
                return new Formatter(new Op(od, this), endpoint.Address.Uri);
            }

            protected override IDispatchMessageFormatter GetReplyDispatchFormatter(OperationDescription od, ServiceEndpoint endpoint)
            {
                return new Formatter(new Op(od, this), endpoint.Address.Uri);
            }
        }

        /// <summary>An operation's web attributes, and its UriTemplate as one regular expression per path segment.</summary>
        class Op
        {
            public readonly OperationDescription Od;
            public readonly string Method;
            public readonly bool WrappedRequest, WrappedResponse, JsonResponse;
            readonly List<Regex> segments = new List<Regex>();
            readonly List<string> names = new List<string>();
            readonly List<KeyValuePair<string, string>> query = new List<KeyValuePair<string, string>>();
            public readonly int Score; // preference when several templates match: literal, then compound, then variable segments

            public Op(OperationDescription od, WebHttpBehavior behavior)
            {
                Od = od;
                var get = od.Behaviors.Find<WebGetAttribute>();
                var invoke = od.Behaviors.Find<WebInvokeAttribute>();
                Method = get != null ? "GET" : invoke != null && invoke.Method != null ? invoke.Method : "POST";
                bool styleSet = get != null ? get.IsBodyStyleSetExplicitly : invoke != null && invoke.IsBodyStyleSetExplicitly;
                var style = !styleSet ? behavior.DefaultBodyStyle : get != null ? get.BodyStyle : invoke.BodyStyle;
                WrappedRequest = style == WebMessageBodyStyle.Wrapped || style == WebMessageBodyStyle.WrappedRequest;
                WrappedResponse = style == WebMessageBodyStyle.Wrapped || style == WebMessageBodyStyle.WrappedResponse;
                bool formatSet = get != null ? get.IsResponseFormatSetExplicitly : invoke != null && invoke.IsResponseFormatSetExplicitly;
                JsonResponse = (!formatSet ? behavior.DefaultOutgoingResponseFormat : get != null ? get.ResponseFormat : invoke.ResponseFormat) == WebMessageFormat.Json;

                string template = get != null ? get.UriTemplate : invoke != null ? invoke.UriTemplate : null;
                if (template == null) // .NET's default: the operation's name, and for GET every parameter in the query
                    template = od.Name + (Method != "GET" ? "" : "?" + string.Join("&", od.Messages[0].Body.Parts.Select(p => p.Name + "={" + p.Name + "}")));
                int q = template.IndexOf('?');
                foreach (string seg in (q < 0 ? template : template.Substring(0, q)).Trim('/').Split('/').Where(s => s != ""))
                {
                    var pieces = Regex.Matches(seg, @"\{([^}]+)\}|[^{]+").Cast<Match>().ToList();
                    string rx = "";
                    for (int i = 0; i < pieces.Count; i++)
                    {
                        if (!pieces[i].Groups[1].Success) { rx += Regex.Escape(pieces[i].Value); continue; }
                        names.Add(pieces[i].Groups[1].Value.TrimStart('*'));
                        rx += pieces[i].Groups[1].Value.StartsWith("*") ? "(.*)" : i == pieces.Count - 1 ? "(.+)" : "(.+?)";
                    }
                    bool literal = pieces.All(p => !p.Groups[1].Success);
                    Score = Score * 3 + (literal ? 2 : pieces.Count > 1 ? 1 : 0);
                    segments.Add(new Regex("^" + rx + "$", literal ? RegexOptions.IgnoreCase : RegexOptions.None));
                }
                if (q >= 0)
                    foreach (string pair in template.Substring(q + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        int eq = pair.IndexOf('=');
                        query.Add(new KeyValuePair<string, string>(eq < 0 ? pair : pair.Substring(0, eq), eq < 0 ? "" : pair.Substring(eq + 1)));
                    }
            }

            /// <summary>The bound variables (names in upper case) if the request URI matches, else null.</summary>
            public Dictionary<string, string> Match(Uri baseUri, Uri to)
            {
                string basePath = baseUri.AbsolutePath.TrimEnd('/'), path = to.AbsolutePath;
                if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) return null;
                var wire = path.Substring(basePath.Length).Trim('/').Split('/').Where(s => s != "").Select(Uri.UnescapeDataString).ToList();
                bool wildcard = segments.Count > 0 && segments[segments.Count - 1].ToString() == "^(.*)$";
                if (wildcard ? wire.Count < segments.Count - 1 : wire.Count != segments.Count) return null;
                var values = new List<string>();
                for (int i = 0; i < segments.Count; i++)
                {
                    string w = i == segments.Count - 1 && wildcard ? string.Join("/", wire.Skip(i)) : wire[i];
                    Match m = segments[i].Match(w);
                    if (!m.Success) return null;
                    for (int g = 1; g < m.Groups.Count; g++) values.Add(m.Groups[g].Value);
                }
                var bound = new Dictionary<string, string>();
                for (int i = 0; i < names.Count; i++) bound[names[i].ToUpperInvariant()] = values[i];
                NameValueCollection sent = HttpUtility.ParseQueryString(to.Query);
                foreach (var pair in query)
                {
                    Match v = Regex.Match(pair.Value, @"^\{(.+)\}$");
                    if (v.Success) bound[v.Groups[1].Value.ToUpperInvariant()] = sent[pair.Key];
                    else if (sent[pair.Key] != pair.Value) return null;
                }
                return bound;
            }
        }

        class Selector : WebHttpDispatchOperationSelector
        {
            readonly List<Op> ops;
            readonly Uri baseUri;

            public Selector(List<Op> ops, Uri baseUri) { this.ops = ops; this.baseUri = baseUri; }

            protected override string SelectOperation(ref Message message, out bool uriMatched)
            {
                Uri to = message.Headers.To;
                var http = message.Properties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
                string method = http != null ? http.Method : "POST";
                var matched = to == null ? new List<Op>() : ops.Where(o => o.Match(baseUri, to) != null).ToList();
                uriMatched = matched.Count > 0;
                Op op = matched.Where(o => string.Equals(o.Method, method, StringComparison.OrdinalIgnoreCase) || o.Method == "*")
                    .OrderByDescending(o => o.Score).FirstOrDefault();
                if (op == null)
                    message.Properties[NotFound.Key] = uriMatched ? string.Join(", ", matched.Select(o => o.Method).Distinct()) : "";
                return op == null ? "" : op.Od.Name;
            }
        }

        /// <summary>No operation: 404 Not Found, or 405 Method Not Allowed when the URI matched another method.</summary>
        class NotFound : IOperationInvoker
        {
            public const string Key = "Host.AllowedMethods";
            public bool IsSynchronous { get { return true; } }
            public object[] AllocateInputs() { return new object[1]; }
            public IAsyncResult InvokeBegin(object i, object[] inputs, AsyncCallback cb, object s) { throw new NotSupportedException(); }
            public object InvokeEnd(object i, out object[] outputs, IAsyncResult r) { throw new NotSupportedException(); }

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                outputs = new object[0];
                object allowed;
                OperationContext.Current.IncomingMessageProperties.TryGetValue(Key, out allowed);
                var http = new HttpResponseMessageProperty { StatusCode = HttpStatusCode.NotFound, SuppressEntityBody = true };
                if (!string.IsNullOrEmpty(allowed as string))
                {
                    http.StatusCode = HttpStatusCode.MethodNotAllowed;
                    http.Headers["Allow"] = (string)allowed;
                }
                Message reply = Message.CreateMessage(MessageVersion.None, (string)null);
                reply.Properties[HttpResponseMessageProperty.Name] = Formatter.WithStatusLine(http);
                return reply;
            }
        }

        /// <summary>Calls the operation unless its request could not be read.</summary>
        class Guard : IOperationInvoker
        {
            readonly IOperationInvoker inner;

            public Guard(IOperationInvoker inner) { this.inner = inner; }
            public bool IsSynchronous { get { return inner.IsSynchronous; } }
            public object[] AllocateInputs() { return inner.AllocateInputs(); }
            public IAsyncResult InvokeBegin(object i, object[] inputs, AsyncCallback cb, object s) { return inner.InvokeBegin(i, inputs, cb, s); }
            public object InvokeEnd(object i, out object[] outputs, IAsyncResult r) { return inner.InvokeEnd(i, out outputs, r); }

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                outputs = new object[0];
                if (OperationContext.Current.IncomingMessageProperties.ContainsKey(Formatter.BadRequest)) return null;
                return inner.Invoke(instance, inputs, out outputs);
            }
        }

        /// <summary>
        /// An exception in an operation: logged to stderr (where IIS would have logged it) and answered as
        /// .NET's webHttp does, 400 Bad Request with its "Request Error" HTML page (Mono sends 500 and a
        /// SOAP-style fault). The exception's message goes in when serviceDebug includes details.
        /// </summary>
        class Errors : IErrorHandler
        {
            public bool HandleError(Exception error)
            {
                return false;
            }

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                fault = Reply(error);
            }

            public static Message Reply(Exception error)
            {
                Console.Error.WriteLine(DateTime.Now.ToString("s") + " " + error);
                while (error is TargetInvocationException && error.InnerException != null) error = error.InnerException;
                var host = OperationContext.Current == null ? null : OperationContext.Current.Host;
                var debug = host == null ? null : host.Description.Behaviors.Find<ServiceDebugBehavior>();
                string text = debug != null && debug.IncludeExceptionDetailInFaults
                    ? "The server encountered an error processing the request. The exception message is '" + HttpUtility.HtmlEncode(error.Message) +
                      "'. See server logs for more details. The exception stack trace is: </p><p>" + HttpUtility.HtmlEncode(error.StackTrace)
                    : "The server encountered an error processing the request. See server logs for more details.";
                byte[] page = System.Text.Encoding.UTF8.GetBytes("<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>Request Error</title></head>" +
                    "<body><div id=\"content\"><p class=\"heading1\">Request Error</p><p>" + text + "</p></div></body></html>");
                // Mono's own message for a raw body (what its encoder writes as is); its type is internal.
                Type raw = typeof(WebHttpBehavior).Assembly.GetType("System.ServiceModel.Dispatcher.WebMessageFormatter+RawMessage");
                var reply = (Message)Activator.CreateInstance(raw, new MemoryStream(page));
                reply.Properties[WebBodyFormatMessageProperty.Name] = new WebBodyFormatMessageProperty(WebContentFormat.Raw);
                var http = new HttpResponseMessageProperty { StatusCode = HttpStatusCode.BadRequest };
                http.Headers[HttpResponseHeader.ContentType] = "text/html";
                reply.Properties[HttpResponseMessageProperty.Name] = Formatter.WithStatusLine(http);
                return reply;
            }
        }

        /// <summary>Reads the parameters from the URI and body, and writes the result, as .NET's webHttp formatter does.</summary>
        class Formatter : IDispatchMessageFormatter
        {
            readonly Op op;
            readonly Uri baseUri;
            readonly QueryStringConverter converter = new QueryStringConverter();

            public Formatter(Op op, Uri baseUri) { this.op = op; this.baseUri = baseUri; }

            public const string BadRequest = "Host.BadRequest";

            // An exception leaving a formatter ends Mono's host process (the fault it then makes for
            // MessageVersion.None can't be written); .NET answers 400 Bad Request without calling the
            // operation, which Guard skips.
            public void DeserializeRequest(Message message, object[] parameters)
            {
                try { Read(message, parameters); }
                catch (Exception e)
                {
                    OperationContext.Current.IncomingMessageProperties[BadRequest] = e;
                }
            }

            public Message SerializeReply(MessageVersion version, object[] parameters, object result)
            {
                object bad = null;
                if (OperationContext.Current != null) OperationContext.Current.IncomingMessageProperties.TryGetValue(BadRequest, out bad);
                if (bad != null) return Errors.Reply((Exception)bad);
                try { return Write(result); }
                catch (Exception e) { return Errors.Reply(e); }
            }

            void Read(Message message, object[] parameters)
            {
                var context = OperationContext.Current;
                if (context != null && context.Extensions.Find<WebOperationContext>() == null)
                    context.Extensions.Add(new WebOperationContext(context));
                // Mono's HTTP channel gives the client's address to POST and PUT messages only.
                if (context != null && !message.Properties.ContainsKey(RemoteEndpointMessageProperty.Name))
                {
                    object request = Get(Get(context.RequestContext, "Context"), "Request");
                    if (request != null)
                        message.Properties[RemoteEndpointMessageProperty.Name] = new RemoteEndpointMessageProperty(
                            (string)Get(request, "ClientIPAddress"), (int)Get(request, "ClientPort"));
                }
                var parts = op.Od.Messages[0].Body.Parts;
                var bound = op.Match(baseUri, message.Headers.To) ?? new Dictionary<string, string>();
                var body = new List<MessagePartDescription>();
                for (int i = 0; i < parts.Count; i++)
                {
                    string value;
                    if (bound.TryGetValue(parts[i].Name.ToUpperInvariant(), out value))
                        parameters[i] = value == null ? null : converter.ConvertStringToValue(value, parts[i].Type);
                    else body.Add(parts[i]);
                }
                var raw = Get(message, "Stream") as Stream; // every body arrives raw: see RawBodies
                if (body.Count == 0 || raw == null) return;
                var http = message.Properties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
                string type = (http == null ? null : http.Headers[HttpRequestHeader.ContentType]) ?? "";
                type = type.Split(';')[0].Trim().ToLowerInvariant();
                var format = type == "application/json" || type == "text/json" ? WebContentFormat.Json
                    : type == "application/xml" || type == "text/xml" || type.EndsWith("+xml") ? WebContentFormat.Xml : WebContentFormat.Raw;
                if (body.Count == 1 && body[0].Type == typeof(Stream))
                {
                    if (format != WebContentFormat.Raw) throw BadFormat(format, "Raw");
                    parameters[parts.IndexOf(body[0])] = raw;
                    return;
                }
                if (format == WebContentFormat.Raw) throw BadFormat(format, "Xml', 'Json");
                var bytes = new MemoryStream();
                raw.CopyTo(bytes);
                if (bytes.Length == 0) return; // an empty body leaves the parameters null, as in .NET
                bool json = format == WebContentFormat.Json;
                XmlDictionaryReader reader = json
                    ? JsonReaderWriterFactory.CreateJsonReader(bytes.ToArray(), XmlDictionaryReaderQuotas.Max)
                    : XmlDictionaryReader.CreateTextReader(bytes.ToArray(), XmlDictionaryReaderQuotas.Max);
                reader.MoveToContent();
                if (!op.WrappedRequest)
                {
                    parameters[parts.IndexOf(body[0])] = Serializer(body[0].Type, null, null, json).ReadObject(reader, false);
                    return;
                }
                var wrapper = op.Od.Messages[0].Body;
                if (json) reader.ReadStartElement("root", ""); else reader.ReadStartElement(wrapper.WrapperName, wrapper.WrapperNamespace);
                while (reader.IsStartElement())
                {
                    var part = body.FirstOrDefault(p => p.Name == reader.LocalName);
                    if (part == null) reader.Skip();
                    else parameters[parts.IndexOf(part)] = Serializer(part.Type, part.Name, json ? null : part.Namespace, json).ReadObject(reader, false);
                }
            }

            /// <summary>Mono's property starts at status 0 and its channel then writes "200 " with no reason phrase.</summary>
            internal static HttpResponseMessageProperty WithStatusLine(HttpResponseMessageProperty http)
            {
                if (http.StatusCode == 0) http.StatusCode = HttpStatusCode.OK;
                if (string.IsNullOrEmpty(http.StatusDescription))
                    http.StatusDescription = HttpWorkerRequest.GetStatusDescription((int)http.StatusCode);
                return http;
            }

            static object Get(object o, string property)
            {
                PropertyInfo p = o == null ? null : o.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                return p == null ? null : p.GetValue(o);
            }

            static Exception BadFormat(WebContentFormat sent, string expected)
            {
                return new InvalidOperationException("The incoming message has an unexpected message format '" + sent +
                    "'. The expected message formats for the operation are '" + expected + "'.");
            }

            Message Write(object result)
            {
                var returned = op.Od.Messages.Count > 1 ? op.Od.Messages[1].Body : null;
                Message reply;
                var http = new HttpResponseMessageProperty();
                if (returned == null || returned.ReturnValue == null || returned.ReturnValue.Type == typeof(void))
                    reply = Message.CreateMessage(MessageVersion.None, (string)null);
                else
                {
                    reply = Message.CreateMessage(MessageVersion.None, null, new Body(op, returned, result));
                    reply.Properties[WebBodyFormatMessageProperty.Name] = new WebBodyFormatMessageProperty(op.JsonResponse ? WebContentFormat.Json : WebContentFormat.Xml);
                    http.Headers[HttpResponseHeader.ContentType] = (op.JsonResponse ? "application/json" : "application/xml") + "; charset=utf-8";
                }
                // What the operation set through WebOperationContext.Current.OutgoingResponse (status, headers).
                var web = WebOperationContext.Current;
                MethodInfo apply = typeof(OutgoingWebResponseContext).GetMethod("Apply", BindingFlags.Instance | BindingFlags.NonPublic);
                if (web != null && apply != null) apply.Invoke(web.OutgoingResponse, new object[] { http });
                reply.Properties[HttpResponseMessageProperty.Name] = WithStatusLine(http);
                return reply;
            }

            class Body : BodyWriter
            {
                readonly Op op;
                readonly MessageBodyDescription returned;
                readonly object result;

                public Body(Op op, MessageBodyDescription returned, object result) : base(true)
                {
                    this.op = op; this.returned = returned; this.result = result;
                }

                protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
                {
                    Type type = returned.ReturnValue.Type;
                    if (!op.WrappedResponse)
                        Serializer(type, null, null, op.JsonResponse).WriteObject(writer, result);
                    else if (op.JsonResponse)
                    {
                        writer.WriteStartElement("root");
                        writer.WriteAttributeString("type", "object");
                        Serializer(type, returned.ReturnValue.Name, null, true).WriteObject(writer, result);
                        writer.WriteEndElement();
                    }
                    else
                    {
                        writer.WriteStartElement(returned.WrapperName, returned.WrapperNamespace);
                        Serializer(type, returned.ReturnValue.Name, returned.ReturnValue.Namespace, false).WriteObject(writer, result);
                        writer.WriteEndElement();
                    }
                }
            }

            static XmlObjectSerializer Serializer(Type type, string name, string ns, bool json)
            {
                if (json) return name == null ? new DataContractJsonSerializer(type) : new DataContractJsonSerializer(type, name);
                return name == null ? new DataContractSerializer(type) : new DataContractSerializer(type, name, ns ?? "");
            }
        }

        /// <summary>Gives the operation an HttpContext of this application, so HostingEnvironment.MapPath maps "~/" to the site.</summary>
        class AspNetContext : ICallContextInitializer
        {
            public object BeforeInvoke(InstanceContext instance, IClientChannel channel, Message message)
            {
                HttpContext previous = HttpContext.Current;
                Uri to = OperationContext.Current.IncomingMessageHeaders.To;
                string page = to == null ? "" : to.AbsolutePath.TrimStart('/');
                string query = to == null ? "" : to.Query.TrimStart('?');
                HttpContext.Current = new HttpContext(new SimpleWorkerRequest(page, query, TextWriter.Null));
                return previous;
            }

            public void AfterInvoke(object previous)
            {
                HttpContext.Current = (HttpContext)previous;
            }
        }
    }
}
