// Stand-in for Microsoft.Owin.Host.SystemWeb, which NuGet does not serve here: runs the OWIN pipeline of
// appSettings owin:appStartup, built once with Microsoft.Owin's AppBuilder, inside ASP.NET; what no middleware
// answers goes on to ASP.NET (MVC).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Compilation;
using Owin;

namespace Microsoft.Owin.Host.SystemWeb
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public class OwinHttpModule : IHttpModule
    {
        private const string PassThrough = "host.PassThrough";
        private static readonly Lazy<AppFunc> pipeline = new Lazy<AppFunc>(Build);

        private static AppFunc Build()
        {
            var builder = (IAppBuilder)Activator.CreateInstance(Type.GetType("Microsoft.Owin.Builder.AppBuilder, Microsoft.Owin", true));
            builder.Properties["builder.DefaultApp"] = new AppFunc(env => Task.FromResult(env[PassThrough] = true));
            Type startup = BuildManager.GetType(ConfigurationManager.AppSettings["owin:appStartup"], true);
            startup.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup), new object[] { builder });
            return (AppFunc)builder.Build(typeof(AppFunc));
        }

        public void Init(HttpApplication context)
        {
            var helper = new EventHandlerTaskAsyncHelper((sender, e) => Invoke(((HttpApplication)sender).Context));
            // This stub runs the whole pipeline at AuthenticateRequest.
            // Microsoft.Owin.Host.SystemWeb by default runs middleware that has no stage marker at
            // PreHandlerExecute, and it honours UseStageMarker.
            context.AddOnAuthenticateRequestAsync(helper.BeginEventHandler, helper.EndEventHandler);
        }

        private static async Task Invoke(HttpContext context)
        {
            HttpRequest request = context.Request;
            string pathBase = request.ApplicationPath.TrimEnd('/');
            var body = new ResponseStream(context.Response);
            var env = body.Env;
            env["owin.Version"] = "1.0";
            env["owin.RequestMethod"] = request.HttpMethod;
            env["owin.RequestScheme"] = request.Url.Scheme;
            env["owin.RequestProtocol"] = request.ServerVariables["SERVER_PROTOCOL"] ?? "HTTP/1.1";
            env["owin.RequestPathBase"] = pathBase;
            env["owin.RequestPath"] = request.Path.Substring(pathBase.Length);
            env["owin.RequestQueryString"] = request.Url.Query.TrimStart('?');
            env["owin.RequestHeaders"] = request.Headers.AllKeys.ToDictionary(k => k, request.Headers.GetValues, StringComparer.OrdinalIgnoreCase);
            env["owin.RequestBody"] = request.InputStream;
            env["owin.ResponseHeaders"] = body.Headers;
            env["owin.ResponseBody"] = body;
            // The call is never cancelled in this stub, whereas Microsoft.Owin.Host.SystemWeb
            // gives a token that is cancelled when the client disconnects.
            env["owin.CallCancelled"] = CancellationToken.None;
            env["server.User"] = context.User;
            await pipeline.Value(env);
            HttpContext.Current = context;
            if (!env.ContainsKey(PassThrough))
            {
                body.Flush();
                context.ApplicationInstance.CompleteRequest();
            }
        }

        public void Dispose() { }

        // Sends the status and headers at its first write or flush, then every write straight through.
        private class ResponseStream : Stream
        {
            public readonly IDictionary<string, object> Env = new Dictionary<string, object>(StringComparer.Ordinal);
            public readonly IDictionary<string, string[]> Headers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            private readonly HttpResponse response;
            private bool started;

            public ResponseStream(HttpResponse response)
            {
                this.response = response;
                response.BufferOutput = false;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                Flush();
                response.OutputStream.Write(buffer, offset, count);
                response.Flush();
            }

            public override void Flush()
            {
                if (started) return;
                started = true;
                object status;
                if (Env.TryGetValue("owin.ResponseStatusCode", out status)) response.StatusCode = (int)status;
                foreach (var header in Headers)
                {
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) response.ContentType = header.Value[0];
                    else foreach (string value in header.Value) response.AppendHeader(header.Key, value);
                }
            }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get; set; }
            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }
}
