/*
 * Starts an OWIN self-hosted web app, set up by Startup, on localhost at the given port, and stops
 * it when the listener is disposed.
 */
using System;
using System.Web.Http;
using Autofac;
using Autofac.Integration.Owin;
using Microsoft.Owin.Hosting;
using Owin;

namespace COM.Standalone.NET.Common.Libraries.OwinServices;

public class Listener : IDisposable
{
    private IDisposable _apiService;
    private string _baseAddress = "http://localhost";

    public Listener(int port)
    {
        _apiService = WebApp.Start<Startup>(string.Format("{0}:{1}/", _baseAddress, port));
    }

    public void Dispose()
    {
        _apiService.Dispose();
    }
}
