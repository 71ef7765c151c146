using System;
using System.IO;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.BackgroundTransfer;
using FubarDev.FtpServer.FileSystem;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace Sellano.Common.Net
{
    /// <summary>
    /// Receives one uploaded file: the client's end point, the file name and the file's content.
    /// </summary>
    public delegate void FtpUploadHandler(string endPoint, string fileName, MemoryStream content);

    /// <summary>
    /// The process's own FTP server on port 21, to which devices push files (e.g. CUCM's CDR on
    /// demand). It logs in only Username with Password, keeps no uploaded file: each one is read into
    /// memory and handed to the OnUpload handlers.
    /// </summary>
    public class EmbeddedFtpServer
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const int Port = 21;

        private static readonly EmbeddedFtpServer _instance = new EmbeddedFtpServer();

        private readonly object _lock = new object();
        private ServiceProvider _services;
        private IFtpServerHost _host;

        public static EmbeddedFtpServer Instance
        {
            get { return _instance; }
        }

        public string Username { get; } = "ftp";

        public string Password { get; } = "ftp";

        /// <summary>
        /// Raised once for each file uploaded, on a thread of the server.
        /// </summary>
        public event FtpUploadHandler OnUpload;

        private EmbeddedFtpServer()
        {
        }

        /// <summary>
        /// Starts listening unless already started; throws when port 21 cannot be listened on.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                if (_host != null)
                    return;
                // Directory listings and the like are served from an empty folder; uploads never reach it.
                string root = Path.Combine(Path.GetTempPath(), "EmbeddedFtpServer");
                Directory.CreateDirectory(root);
                var services = new ServiceCollection();
                services.AddFtpServer(builder => builder.Services
                    .AddSingleton<IMembershipProvider>(new MembershipProvider(this))
                    .AddScoped<IFileSystemClassFactory>(sp => new UploadFileSystemFactory(this, root, sp.GetRequiredService<IFtpConnectionAccessor>())));
                services.Configure<FtpServerOptions>(opt => opt.Port = Port);
                _services = services.BuildServiceProvider();
                _host = _services.GetRequiredService<IFtpServerHost>();
                _host.StartAsync(CancellationToken.None).Wait();
                // A port in use fails only the server's background listener, which Stop would rethrow;
                // instead Start fails and stays unstarted, so that the next Start tries again.
                if (!_services.GetRequiredService<IFtpServer>().Ready)
                {
                    _services.Dispose();
                    _host = null;
                    _services = null;
                    throw new IOException("Embedded ftp server cannot listen on port " + Port);
                }
                Logger.Info("Embedded ftp server listening on port {0}", Port);
            }
        }

        /// <summary>
        /// Stops listening, if started.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                if (_host == null)
                    return;
                _host.StopAsync(CancellationToken.None).Wait();
                _services.Dispose();
                _host = null;
                _services = null;
                Logger.Info("Embedded ftp server stopped");
            }
        }

        private void RaiseUpload(string endPoint, string fileName, MemoryStream content)
        {
            Logger.Debug("Received {0} from {1} with {2} bytes", fileName, endPoint, content.Length);
            OnUpload?.Invoke(endPoint, fileName, content);
        }

        #region FTP server parts

        private class MembershipProvider : IMembershipProvider
        {
            private readonly EmbeddedFtpServer _server;

            public MembershipProvider(EmbeddedFtpServer server)
            {
                _server = server;
            }

            public Task<MemberValidationResult> ValidateUserAsync(string username, string password)
            {
                if (username != _server.Username || password != _server.Password)
                    return Task.FromResult(new MemberValidationResult(MemberValidationStatus.InvalidLogin));
                var identity = new ClaimsIdentity("ftp");
                identity.AddClaim(new Claim(ClaimTypes.Name, username));
                return Task.FromResult(new MemberValidationResult(MemberValidationStatus.AuthenticatedUser, new ClaimsPrincipal(identity)));
            }
        }

        /// <summary>
        /// One file system per connection, so that uploads know the client's end point.
        /// </summary>
        private class UploadFileSystemFactory : IFileSystemClassFactory
        {
            private readonly EmbeddedFtpServer _server;
            private readonly string _root;
            private readonly IFtpConnectionAccessor _connection;

            public UploadFileSystemFactory(EmbeddedFtpServer server, string root, IFtpConnectionAccessor connection)
            {
                _server = server;
                _root = root;
                _connection = connection;
            }

            public Task<IUnixFileSystem> Create(IAccountInformation accountInformation)
            {
                string endPoint = _connection.FtpConnection.RemoteEndPoint.ToString();
                return Task.FromResult<IUnixFileSystem>(new UploadFileSystem(_server, endPoint, _root));
            }
        }

        /// <summary>
        /// The folder's file system, except that a stored file is read into memory and raised as an
        /// upload instead of being written.
        /// </summary>
        private class UploadFileSystem : DotNetFileSystem, IUnixFileSystem
        {
            private readonly EmbeddedFtpServer _server;
            private readonly string _endPoint;

            public UploadFileSystem(EmbeddedFtpServer server, string endPoint, string root) : base(root, false)
            {
                _server = server;
                _endPoint = endPoint;
            }

            Task<IBackgroundTransfer> IUnixFileSystem.CreateAsync(IUnixDirectoryEntry targetDirectory, string fileName, Stream data, CancellationToken cancellationToken)
            {
                return ReceiveAsync(fileName, data, cancellationToken);
            }

            Task<IBackgroundTransfer> IUnixFileSystem.ReplaceAsync(IUnixFileEntry fileEntry, Stream data, CancellationToken cancellationToken)
            {
                return ReceiveAsync(fileEntry.Name, data, cancellationToken);
            }

            private async Task<IBackgroundTransfer> ReceiveAsync(string fileName, Stream data, CancellationToken cancellationToken)
            {
                var content = new MemoryStream();
                await data.CopyToAsync(content, 81920, cancellationToken);
                content.Position = 0;
                _server.RaiseUpload(_endPoint, fileName, content);
                return null;
            }
        }

        #endregion
    }
}
