/*
 * Runs an in-process FTP server for a test class and tears it down afterwards. The constructor
 * finds a free loopback port and builds a service container whose file system is rooted at a fresh
 * temp folder. The only login it accepts is App's FTP user and password. It starts the host
 * synchronously and then publishes the address into App.JL_FTP_ADDRESS, which is shared static
 * state that tests may overwrite and restore from Address.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;

/// The camera's FTP server on 127.0.0.1 (a free port), serving Root to App's user and password; App.JL_FTP_ADDRESS points at it.
public sealed class FtpFixture : IDisposable
{
	public readonly string Root = Directory.CreateTempSubdirectory("ftp").FullName;
	public readonly string Address;
	readonly ServiceProvider services;
	readonly IFtpServerHost host;

	public FtpFixture()
	{
		// Binding port 0 lets the OS pick an unused port; the probe stops at once so the FTP
		// server can bind the same number.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		services = new ServiceCollection()
			.Configure<DotNetFileSystemOptions>(o => o.RootPath = Root)
			.Configure<FtpServerOptions>(o => { o.ServerAddress = "127.0.0.1"; o.Port = port; })
			.AddFtpServer(b => b.UseDotNetFileSystem().UseSingleRoot())
			.AddSingleton<IMembershipProvider, AppMembers>()
			.BuildServiceProvider();
		host = services.GetRequiredService<IFtpServerHost>();
		host.StartAsync(CancellationToken.None).Wait();
		// Set last, so the address points here only after the host has started.
		App.JL_FTP_ADDRESS = Address = "ftp://127.0.0.1:" + port + "/";
	}

	/// <summary>
	/// Stops the host before disposing the container that owns it, then deletes the served folder
	/// with whatever tests left in it.
	/// </summary>
	public void Dispose()
	{
		host.StopAsync(CancellationToken.None).Wait();
		services.Dispose();
		Directory.Delete(Root, true);
	}

	class AppMembers : IMembershipProvider
	{
		/// <summary>
		/// Any other user or password gets InvalidLogin.
		/// </summary>
		public Task<MemberValidationResult> ValidateUserAsync(string user, string password) => Task.FromResult(
			user == App.JL_FTP_USER && password == App.JL_FTP_PASS
				? new MemberValidationResult(MemberValidationStatus.AuthenticatedUser, new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, user) }, "app")))
				: new MemberValidationResult(MemberValidationStatus.InvalidLogin));
	}
}
