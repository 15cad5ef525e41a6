// Stand-in for the remote service (authentication, citations, quotations, entities, delivery,
// work folders, clause bank, dynamic UI, version management) and the local search app. This file
// holds the HTTP listener, the routes and the sessions; the partial files beside it answer them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LN.LMO.Shared.Contracts;
using Telbeno.Zalsatia.Common;

namespace StandInService
{
    public partial class StandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<RouteEntry> _routes = new List<RouteEntry>();
        private readonly object _lock = new object();

        // The users that signed in, by the application and session tokens issued to them.
        private readonly Dictionary<string, User> _tokens = new Dictionary<string, User>();

        public StandIn(string url)
        {
            _listener.Prefixes.Add(url.TrimEnd('/') + "/");
            AddAuthenticationRoutes();
            AddJobRoutes();
            AddDeliveryRoutes();
            AddWorkFolderRoutes();
            AddLocalSearchRoutes();
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Answer(context));
            }
        }

        private void Route(string method, string pattern, Func<Call, Reply> answer, bool signedIn = true)
        {
            _routes.Add(new RouteEntry
            {
                Method = method,
                Pattern = new Regex("^" + pattern + "$", RegexOptions.IgnoreCase),
                Answer = answer,
                SignedIn = signedIn
            });
        }

        private void Answer(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                Call call = new Call { Request = context.Request };
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    call.Body = reader.ReadToEnd();
                }
                reply = Dispatch(call);
            }
            catch (Exception ex)
            {
                reply = Reply.Status(400, ex.Message);
            }

            HttpListenerResponse response = context.Response;
            response.StatusCode = reply.Code;
            response.ContentType = reply.ContentType;
            foreach (KeyValuePair<string, string> header in reply.Headers)
            {
                response.AppendHeader(header.Key, header.Value);
            }
            byte[] body = Encoding.UTF8.GetBytes(reply.Body);
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private Reply Dispatch(Call call)
        {
            string path = call.Request.Url.AbsolutePath;
            foreach (RouteEntry route in _routes.Where(r => r.Method == call.Request.HttpMethod))
            {
                call.Match = route.Pattern.Match(path);
                if (!call.Match.Success)
                {
                    continue;
                }
                if (route.SignedIn)
                {
                    call.User = SignedInUser(call.Request);
                    if (call.User == null)
                    {
                        // A session that this service did not issue: the client signs the user out.
                        return Reply.Status(417, CommonFunctions.DataContractSerialize(typeof(Error), new Error { ResponseErrorCode = HttpStatusCode.ExpectationFailed }));
                    }
                }
                lock (_lock)
                {
                    return route.Answer(call);
                }
            }
            return Reply.Status(404, "No such operation: " + call.Request.HttpMethod + " " + path);
        }

        /// <summary>
        /// The user whose tokens the request carries. Every token sent must be one issued here.
        /// </summary>
        private User SignedInUser(HttpListenerRequest request)
        {
            string[] sent = new[] { request.Headers["X-LN-Application"], request.Headers["X-LN-Session"] }
                .Where(token => !string.IsNullOrEmpty(token)).ToArray();
            lock (_lock)
            {
                if (sent.Length == 0 || sent.Any(token => !_tokens.ContainsKey(token)))
                {
                    return null;
                }
                return _tokens[sent[0]];
            }
        }

        private class RouteEntry
        {
            public string Method;
            public Regex Pattern;
            public Func<Call, Reply> Answer;
            public bool SignedIn;
        }

        /// <summary>
        /// One request: its body, the groups of the path that matched, and the user who sent it.
        /// </summary>
        private class Call
        {
            public HttpListenerRequest Request;
            public string Body;
            public Match Match;
            public User User;

            public string this[int group]
            {
                get { return Match.Groups[group].Value; }
            }

            public T Xml<T>()
            {
                return (T)CommonFunctions.DeserializeObject(Body, typeof(T));
            }

            public T DataContract<T>()
            {
                return (T)CommonFunctions.DataContractDeserializeObject(Body, typeof(T));
            }
        }

        private class Reply
        {
            public int Code = 200;
            public string Body = string.Empty;
            public string ContentType = "text/xml";
            public Dictionary<string, string> Headers = new Dictionary<string, string>();

            public static Reply Status(int code, string body = "")
            {
                return new Reply { Code = code, Body = body };
            }

            public static Reply Text(string body)
            {
                return new Reply { Body = body };
            }

            /// <summary>
            /// The value written with the XmlSerializer.
            /// </summary>
            public static Reply Xml(object value)
            {
                return Text(CommonFunctions.XmlSerialize(value.GetType(), value));
            }

            /// <summary>
            /// The value written with the DataContractSerializer.
            /// </summary>
            public static Reply DataContract(object value)
            {
                return Text(CommonFunctions.DataContractSerialize(value.GetType(), value));
            }
        }
    }
}
