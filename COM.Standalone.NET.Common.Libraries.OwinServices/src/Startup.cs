/*
 * Sets up the OWIN pipeline in order: CORS first, then Autofac middleware, then Web API routing.
 * Types to inject come from appSettings keys of the form "Dependency-Name". Each is loaded from an
 * assembly file in the current directory and registered in one container, which both the
 * middleware and Web API resolve from.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using Autofac;
using Autofac.Integration.Owin;
using Autofac.Integration.WebApi;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Owin;

namespace COM.Standalone.NET.Common.Libraries.OwinServices;

public class Startup
{
    private readonly string _CorsConfiguration = "Localhost";

    public void Configuration(IAppBuilder appBuilder)
    {
        // The resolver runs for each request and builds a policy from that request's Origin
        // header, so the caller's origin is allowed only when it is a localhost URL.
        appBuilder.UseCors(new Microsoft.Owin.Cors.CorsOptions
        {
            PolicyProvider = new Microsoft.Owin.Cors.CorsPolicyProvider
            {
                PolicyResolver = request => Task.FromResult(CreateCorsPolicy(request.Headers.Get("Origin")))
            }
        });

        var builder = new ContainerBuilder();

        foreach (var key in ConfigurationManager.AppSettings.Keys)
        {
            var name = key.ToString().Split('-');

            if (name[0] == "Dependency")
            {
                var value = ConfigurationManager.AppSettings.Get(key.ToString())!;
                var dependencyAssembly = Assembly.LoadFrom(Directory.GetCurrentDirectory() + @"//" + value);
                // For key "Dependency-Foo" with value "My.Lib.dll", the type name is "My.Lib."
                // plus "Foo", giving "My.Lib.Foo".
                var dependencyClass = dependencyAssembly.GetType(value.Replace("dll", "") + name[1]);

                // Calling UsingConstructor with no argument types makes Autofac use the
                // parameterless constructor.
                builder.RegisterType(dependencyClass!).UsingConstructor();
            }
        }

        var container = builder.Build();

        appBuilder.UseAutofacMiddleware(container);

        var config = new HttpConfiguration();
        // Web API builds the registered types, controllers among them, from the container.
        config.DependencyResolver = new AutofacWebApiDependencyResolver(container);

        config.Routes.MapHttpRoute(
            "DefaultApi",
            "api/{controller}/{action}/{id}",
            new { id = RouteParameter.Optional }
        );

        appBuilder.UseWebApi(config);
    }

    private static System.Web.Cors.CorsPolicy CreateCorsPolicy(string? origin)
    {
        var policy = new System.Web.Cors.CorsPolicy
        {
            AllowAnyHeader = true,
            AllowAnyMethod = true,
            SupportsCredentials = true
        };

        // A null, empty or relative origin fails TryCreate, which leaves Origins empty, so no
        // origin is allowed.
        if (Uri.TryCreate(origin, UriKind.Absolute, out var uri) && uri.Host == "localhost")
        {
            policy.Origins.Add(origin!);
        }

        return policy;
    }

    public void ConfigurationServices(IServiceCollection services)
    {
        services.AddCors(options =>
        {
            options.AddPolicy(_CorsConfiguration, builder =>
            {
                builder.SetIsOriginAllowed(origin => new Uri(origin).Host == "localhost");
            });
        });
    }
}
