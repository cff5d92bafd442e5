/*
 * Sets up what all test classes share. One fixture initialises SharedData and the logger once and,
 * on disposal, removes the organization's whole registry key. Static helpers write or remove the
 * per-user install key, and PackageServer serves the package over HTTP on a free local port.
 * PackageServer rewrites SharedData.REMOTE_ROOT, so each one must be created before the download
 * it serves and disposed after it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Win32;
using winBundle.Core;
using Xunit;

namespace winBundle.Tests
{
    /// <summary>
    /// The tests share the registry, the temp folders, SharedData and LoggerProvider, so they run in one
    /// collection, initialised once as Program does.
    /// </summary>
    [CollectionDefinition("winBundle")]
    public class WinBundleCollection : ICollectionFixture<TestEnvironment>
    {
    }

    public class TestEnvironment : IDisposable
    {
        public static readonly byte[] MsiSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        public TestEnvironment()
        {
            SharedData.Init();
            LoggerProvider.Initialize(new FileLogger());
        }

        /// <summary>
        /// For example, ORGANIZATION Org and PRODUCT Prod give SOFTWARE\Org\Prod under the current
        /// user.
        /// </summary>
        private static string ProductKey => @"SOFTWARE\" + SharedData.ORGANIZATION + @"\" + SharedData.PRODUCT;

        /// <summary>Registers a per-user installation, as the product's own setup does.</summary>
        public static void SetPerUserInstall(string version, string applicationPath)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ProductKey))
            {
                key.SetValue("UpdateVersion", version);
                key.SetValue("ApplicationPath", applicationPath);
            }
        }

        public static void RemovePerUserInstall()
        {
            Registry.CurrentUser.DeleteSubKeyTree(ProductKey, false);
        }

        public void Dispose()
        {
            // Removes the parent of ProductKey, so anything the tests left under the organization
            // goes too.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\" + SharedData.ORGANIZATION, false);
        }
    }

    /// <summary>Serves the package at SharedData.REMOTE_ROOT on 127.0.0.1; 404 when package is null.</summary>
    public sealed class PackageServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public PackageServer(byte[]? package)
        {
            // Binding to port 0 lets the system pick a free port, which is read and then released
            // for HttpListener to use.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            SharedData.REMOTE_ROOT = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(SharedData.REMOTE_ROOT);
            _listener.Start();
            Task.Run(() => Serve(package));
        }

        private void Serve(byte[]? package)
        {
            string packageUrl = "/" + SharedData.ORGANIZATION + "-" + SharedData.VERSION + ".msi";
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose closes the listener, which ends this loop and
                    // the background task.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // For example, ORGANIZATION Org and VERSION 2.0 give the path /Org-2.0.msi; any
                // other path, or a null package, gets 404.
                if (package != null && context.Request.Url.AbsolutePath == packageUrl)
                {
                    context.Response.OutputStream.Write(package, 0, package.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
