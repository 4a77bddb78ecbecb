/*
 * The app's own FTP client on sockets, used by CustomFtp in place of FtpWebRequest. GetResponse logs
 * in (USER / PASS), sets the transfer type (TYPE I when UseBinary), and runs Method on the URI's path:
 * LIST and RETR over a passive data connection, DELE on the control connection. A reply of an
 * unexpected class throws a WebException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

public class CustomFtpRequest
{
	public NetworkCredential Credentials;
	public bool UseBinary;
	public bool UsePassive;
	// Each request has its own session: Close ends it either way.
	public bool KeepAlive;
	public string Method;

	private Uri uri;

	public CustomFtpRequest(string uri)
	{
		this.uri = new Uri(uri);
	}

	public CustomFtpResponse GetResponse()
	{
		CustomFtpResponse response = new CustomFtpResponse(new TcpClient(uri.Host, uri.Port));
		try
		{
			response.Command(null, "2");
			string user = Credentials != null ? Credentials.UserName : "anonymous";
			string pass = Credentials != null ? Credentials.Password : "anonymous@";
			if (response.Command("USER " + user, "23").StartsWith("3"))
			{
				response.Command("PASS " + pass, "2");
			}
			response.Command(UseBinary ? "TYPE I" : "TYPE A", "2");

			string path = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
			if (Method == "DELE")
			{
				response.Command("DELE " + path, "2");
				return response;
			}
			if (!UsePassive)
			{
				throw new NotSupportedException("Only passive FTP is supported");
			}
			Match m = Regex.Match(response.Command("PASV", "2"), @"(\d+),(\d+),(\d+),(\d+),(\d+),(\d+)");
			if (!m.Success)
			{
				throw new WebException("Bad PASV reply: " + response.StatusDescription);
			}
			string dataHost = m.Groups[1].Value + "." + m.Groups[2].Value + "." + m.Groups[3].Value + "." + m.Groups[4].Value;
			int dataPort = int.Parse(m.Groups[5].Value) * 256 + int.Parse(m.Groups[6].Value);
			response.OpenData(new TcpClient(dataHost, dataPort));
			response.Command(path.Length > 0 ? Method + " " + path : Method, "1");
			if (Method == "LIST")
			{
				// A listing is read whole, so readers peeking for its end see the real end.
				response.BufferData();
			}
			return response;
		}
		catch
		{
			response.Close();
			throw;
		}
	}
}
