/*
 * Configures the ASP.NET Core side. Services set up in-memory IP rate limiting, which caps
 * /forget-password at 10 requests per day per IP, and remove the form size limits. Configure
 * installs an HTML error page, the rate limiter and one terminal delegate that routes by the first
 * path segment. A few fixed segments are answered directly or with 404. Any other segment is
 * looked up in Assembly's handler table, instantiated (optionally from a query value), given the
 * request, timed, processed and flushed; unknown segments redirect to "/". Only dispatched or
 * redirected requests stamp Program.LastEvent, which drives Program's idle shutdown.
 */
namespace ZaldaFen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Primitives;
    using Microsoft.AspNetCore.Http.Features;
    using Microsoft.AspNetCore.Http;
    using System.IO;
    using System.Text;
    using System.Diagnostics;
    using AspNetCoreRateLimit;

    using AngleSharp.Dom;
    using System.Xml.Linq;

    internal sealed class Startup
    {
        /// <summary>
        /// Registers the options, stores and processing strategy AspNetCoreRateLimit needs, then
        /// the form limits.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddMemoryCache();
            services.Configure<IpRateLimitOptions>(options =>
            {
                // Endpoint limiting lets the rule target one route. With StackBlockedRequests
                // false, requests already rejected with 429 do not count toward the quota.
                options.EnableEndpointRateLimiting = true;
                options.StackBlockedRequests = false;
                options.HttpStatusCode = StatusCodes.Status429TooManyRequests;
                // The client IP is read from X-Real-IP when that header is present, and X-ClientId
                // identifies the client.
                options.RealIpHeader = "X-Real-IP";
                options.ClientIdHeader = "X-ClientId";
                // The body sent with every 429, written as an HTML page.
                options.QuotaExceededResponse = new QuotaExceededResponse
                {
                    Content = "<html> <head><title>You have reached a limit for resetting password. | T and O Accounts web - Cloud Accounting Software</title> <link rel=\"shortcut icon\" type=\"image/x-icon\" href=\"https://assets.example/icon_image_256X256.png\"></head> <body> <div style=\"border-radius: 10px;padding: 10px;text-align: center;font-weight: bold;color: #721c24;background-color: #f8d7da;border-color: #f5c6cb;\">You have reached a limit for resetting password. You are able to reset your password not more than 10 times per day. <a href=\"https://accounting.example/\" target=\"_blank\">RentaVex</a> limits password resetting to avoid web penetration, ip restriction, MITM, Brute Force, Dictionary etc attack. Change your password on a regular basis and keep it in a safe location. </div> <script type=\"text/javascript\">alert(\"You have reached a limit for resetting password. \"); </script> </body> </html>",
                    ContentType = "text/html",
                    StatusCode = StatusCodes.Status429TooManyRequests
                };
                options.GeneralRules = new List<RateLimitRule>
                {
                    new RateLimitRule
                    {
                        // The "*" verb matches any HTTP method, so within one day the eleventh
                        // /forget-password request from an IP gets the 429 page.
                        Endpoint = "*:/forget-password",
                        Period = "1d",
                        Limit = 10,
                    },
                };
            });
            // Singletons backed by the memory cache, so counters live for the process lifetime and
            // start over on restart.
            services.AddSingleton<IIpPolicyStore, MemoryCacheIpPolicyStore>();
            services.AddSingleton<IRateLimitCounterStore, MemoryCacheRateLimitCounterStore>();
            services.AddSingleton<IRateLimitConfiguration, RateLimitConfiguration>();
            services.AddSingleton<IProcessingStrategy, AsyncKeyLockProcessingStrategy>();
            services.AddInMemoryRateLimiting();
            // Setting every form and multipart limit to its type's maximum removes the size and
            // count caps on posted forms.
            services.Configure<FormOptions>(options => 
            {
                options.ValueCountLimit = int.MaxValue;
                options.ValueLengthLimit = int.MaxValue;
                options.MemoryBufferThreshold = int.MaxValue;
                options.MultipartBodyLengthLimit = long.MaxValue;
                options.MultipartHeadersLengthLimit = int.MaxValue;
            });
        }

        public void Configure(IApplicationBuilder app)
        {
            // Registered first so it wraps the rate limiter and the dispatch delegate; exceptions
            // from either render this page.
            app.UseExceptionHandler
            (
                errorApp => errorApp.Run
                (
                    async context =>
                    {
                        // Error can be null, and the null-conditional leaves exception null in
                        // that case.
                        var exception = context.Features.Get<Microsoft.AspNetCore.Diagnostics.IExceptionHandlerPathFeature>()?.Error;

                        // Status and content type can only change before headers are sent; if a
                        // handler had already started writing, the error HTML is appended to its
                        // partial output.
                        if (!context.Response.HasStarted)
                        {
                            context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                            context.Response.ContentType = "text/html";
                        }

                        await context.Response.WriteAsync("<h1 style=\" background: #f0f8ff; padding: 18px; font-weight: bolder; border-radius: 10px; \">" + "RentaVexdotNet" + typeof(Program).Assembly.GetName().Version.ToString() + "</h1>");
                        await context.Response.WriteAsync("<h2 style=\"padding-left: 18px; font-weight: bolder; color: #ff0000;\">Something went wrong</h2>");
                        // The Guid is fresh per error, hidden by display:none, and not logged in
                        // the shown code.
                        await context.Response.WriteAsync("<h2 style=\" padding-left: 18px; font-weight: bolder; color: #e9e9e9; display: none; \">Error ref : " + Guid.NewGuid().ToString() + "</h2>");
                        await context.Response.WriteAsync("<hr />");

                        if (exception != null)
                        {
                            // Only the HTML-encoded message is shown, never the stack trace.
                            await context.Response.WriteAsync("<pre style=\" padding: 18px; overflow: auto; font-size: 85 %; line-height: 1.45; color: black; background-color: #dddddd; border-radius: 10px; \">" + System.Net.WebUtility.HtmlEncode(exception.Message) + "</pre>");
                            await context.Response.WriteAsync("<hr />");

                            // The result of SetIfLow only changes which HTML comment is written.
                            if (!WorkingSet64.SetIfLow()) 
                            {
                                await context.Response.WriteAsync("<!-- <span style=\"padding-left: 18px; font-weight: bolder; color: #000000;\">WorkingSet64 not updated. </span> -->");
                            }
                            else
                            {
                                await context.Response.WriteAsync("<!-- <span style=\"padding-left: 18px; font-weight: bolder; color: #000000;\">WorkingSet64 updated. </span> -->");
                            }
                        }

                        await context.Response.WriteAsync("<p style=\"padding-left: 18px;\"><a href=\"javascript:window.history.back();\" style=\" color: #ffffff; background-color: #2ca01c; border-color: #00000000; border-radius: 4px; padding: 6px 12px; text-decoration: unset; \">" + "Go back" + "</a>");

                    }
                )
            );
            // Placed after the exception handler and before dispatch, so limited requests never
            // reach a handler.
            app.UseIpRateLimiting();

            app.Run(async context =>
            {
                // Takes the first path segment: "/status/x" splits into "", "status", "x" and
                // yields "status"; "/" yields "". Comparisons below are exact and case-sensitive
                // against lower-cased literals.
                string path = context.Request.Path.Value.Split('/').Skip(1).FirstOrDefault() ?? string.Empty;

                // These early-return branches skip the LastEvent update, so they do not reset the
                // idle timer.
                if (path.Equals("guides".ToLowerInvariant()))
                {
                    string responseData = @"<pre style="" padding: 18px; overflow: auto; font-size: 85 %; line-height: 1.45; color: black; background-color: #dddddd; border-radius: 10px; ""><span style=""font-weight: bold;"">Guides &amp; Documentation : </span>Please visit  <a href=""https://accounting.example/"" style=""color: #0284c7;text-decoration: none;font-weight: bolder;"" target=""_blank"">Two Accounts <sup style=""font-family: sans-serif;border-radius: 15px;border: solid;padding: 3px;border-width: 1px;font-size: 9px;"">web</sup> </a> for Guides & Documentation.</pre>";
                    var responseBytes = Encoding.UTF8.GetBytes(responseData);
                    context.Response.ContentType = "text/html";
                    await context.Response.Body.WriteAsync(responseBytes, 0, responseBytes.Length);
                    // CompleteAsync ends the response so nothing later can append to it.
                    await context.Response.CompleteAsync();
                    return;
                }

                if (path.Equals("pathindex".ToLowerInvariant()))
                {
                    // Answers with the server's data directory path as the body.
                    string responseData = TwoAccountsWebdotNet.ApplicationData.BaseDirectory;
                    var responseBytes = Encoding.UTF8.GetBytes(responseData);
                    context.Response.ContentType = "text/html";
                    await context.Response.Body.WriteAsync(responseBytes, 0, responseBytes.Length);
                    await context.Response.CompleteAsync();
                    return;
                }
                // These segments get a bare 404 before the handler table is consulted.
                if (path.Equals("api2".ToLowerInvariant()))
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    await context.Response.CompleteAsync();
                    return;
                }
                if (path.Equals("meta".ToLowerInvariant()))
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    await context.Response.CompleteAsync();
                    return;
                }
                if (path.Equals("purge".ToLowerInvariant()))
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    await context.Response.CompleteAsync();
                    return;
                }
                if (path.Equals("purge-success".ToLowerInvariant()))
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    await context.Response.CompleteAsync();
                    return;
                }
                if (path.Equals("purge-download".ToLowerInvariant()))
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    await context.Response.CompleteAsync();
                    return;
                }
                // The literal is lower-cased, so only "/status" matches and "/Status" falls
                // through to handler lookup.
                if (path.Equals("Status".ToLowerInvariant()))
                {
                    context.Response.ContentType = "text/plain";

                    System.Text.StringBuilder builder_ = new System.Text.StringBuilder();

                        // The using disposes the process handle; Refresh discards cached values so
                        // the counters are current.
                        using var process = Process.GetCurrentProcess();
                        process.Refresh();

                        // The starred line is the value held by WorkingSet64, shown beside the
                        // live process counter. The "#,#" format groups thousands and renders zero
                        // as an empty string.
                        builder_.AppendLine($"WorkingSet64*              : {WorkingSet64.Get().ToString("#,#")}");
                        builder_.AppendLine($"WorkingSet64               : {process.WorkingSet64.ToString("#,#")}");
                        builder_.AppendLine($"PeakWorkingSet64           : {process.PeakWorkingSet64.ToString("#,#")}");
                        builder_.AppendLine($"NonpagedSystemMemorySize64 : {process.NonpagedSystemMemorySize64.ToString("#,#")}");
                        builder_.AppendLine($"PagedMemorySize64          : {process.PagedMemorySize64.ToString("#,#")}");
                        builder_.AppendLine($"PagedSystemMemorySize64    : {process.PagedSystemMemorySize64.ToString("#,#")}");
                        builder_.AppendLine($"PeakPagedMemorySize64      : {process.PeakPagedMemorySize64.ToString("#,#")}");
                        builder_.AppendLine($"PeakVirtualMemorySize64    : {process.PeakVirtualMemorySize64.ToString("#,#")}");
                        builder_.AppendLine($"PrivateMemorySize64        : {process.PrivateMemorySize64.ToString("#,#")}");
                        builder_.AppendLine($"VirtualMemorySize64        : {process.VirtualMemorySize64.ToString("#,#")}");
                        // Uptime in fractional hours, computed in UTC.
                        builder_.AppendLine($"StartTime                  : {(DateTime.UtcNow - process.StartTime.ToUniversalTime()).TotalHours.ToString()} hours ago");
                        builder_.AppendLine($"IdleTime                   : {(DateTime.UtcNow - Program.LastEvent).TotalSeconds.ToString()} seconds");
                        await context.Response.WriteAsync(builder_.ToString());

                } else 
                {
                    if (Assembly.ContainsHttpHandler(path))
                    {
                        Type handlerType = Assembly.GetHttpHandlerType(path);

                        // A version mismatch between this assembly and HttpFramework throws
                        // FormatException, which the exception handler turns into the error page.
                        if (typeof(Startup).Assembly.GetName().Version.ToString() != typeof(HttpFramework.HttpHandler).Assembly.GetName().Version.ToString())
                        {
                            throw new FormatException();
                        }

                        HttpFramework.HttpHandler handler;
                        // Resources handlers are always created fresh and never deserialized from
                        // the query.
                        if (handlerType == typeof(HttpHandlers.Resources))
                        {
                            handler = (HttpFramework.HttpHandler)Activator.CreateInstance(handlerType);
                        }
                        else
                        {
                            // The handler is deserialized only when the query contains "&Array="
                            // and the text up to the next '&' has no '='. "?a=1&Array=xyz&b=2"
                            // passes "xyz" to Deserialize2, while "?Array=xyz" (no leading '&')
                            // creates a new instance.
                            handler = string.IsNullOrWhiteSpace(context.Request.QueryString.Value) || !context.Request.QueryString.Value.Contains("&Array=") || context.Request.QueryString.Value.Split("&Array=")[1].Split('&')[0].Contains('=') ? (HttpFramework.HttpHandler)Activator.CreateInstance(handlerType) : (HttpFramework.HttpHandler)HttpFramework.Serialization.Deserialize2(handlerType, context.Request.QueryString.Value.Split("&Array=")[1].Split('&')[0]);
                        }
                        // The request, response and features must be attached before
                        // ProcessRequest runs.
                        handler.Request = context.Request;
                        handler.Response = context.Response;
                        handler.Features = context.Features;
                        // Set before the handler runs, so the handler may still override it.
                        context.Response.Headers["Cache-Control"] = new StringValues("no-cache, no-store");

                        // Sentry
                        var transaction = Sentry.SentrySdk.StartTransaction((context.Request.Method + " " + path), context.Request.Host.Value);
                        // Stored in the request features, which the handler also holds, so handler
                        // code can read elapsed time.
                        System.Diagnostics.Stopwatch stopwatch = new Stopwatch();
                        stopwatch.Start();
                        context.Features.Set(stopwatch);
                        await handler.ProcessRequest();

                        if (ZaldaFen.Edition.IsCloud)
                        {
                            // Finish is called only in the cloud edition and only for requests
                            // taking longer than one second.
                            if (DateTime.UtcNow - transaction.StartTimestamp > TimeSpan.FromSeconds(1))
                            {
                                transaction.Finish();
                            }
                        }
                        // Flush runs after ProcessRequest and after the transaction check.
                        await handler.Flush();
                    }
                    else
                    {
                        // Any segment without a registered handler, including the empty root
                        // segment unless it is registered, is redirected to "/".
                        context.Response.Redirect("/");
                    }
                    // Reached after both dispatch and redirect; if ProcessRequest or Flush throws,
                    // this update is skipped.
                    Program.LastEvent = DateTime.UtcNow;
                }
            });
        }


/// <summary>
/// Nested in Startup; every property, including Port and EnableSsl, is a string.
/// </summary>
public class forgetPasswordJson
        {
            public string Port { get; set; }
            public string SMTPHost { get; set; }
            public string emailAddress { get; set; }
            public string SMTPpassword { get; set; }
            public string EnableSsl { get; set; }
        }
    }
}
