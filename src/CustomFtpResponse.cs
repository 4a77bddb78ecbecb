/*
 * The answer of a CustomFtpRequest: it holds the control connection and, for LIST and RETR, the data
 * connection that GetResponseStream returns. Close ends the transfer (reading its final reply) and
 * the session (QUIT).
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class CustomFtpResponse
{
	private const int Timeout = 10000;

	public string StatusDescription;

	private TcpClient control;
	private StreamReader reader;
	private NetworkStream writer;
	private TcpClient data;
	private Stream dataStream;

	public CustomFtpResponse(TcpClient control)
	{
		this.control = control;
		control.ReceiveTimeout = Timeout;
		control.SendTimeout = Timeout;
		writer = control.GetStream();
		reader = new StreamReader(writer, Encoding.UTF8);
	}

	// Sends a command (none: reads the greeting) and returns its reply, which must start with one of
	// the expected digits.
	public string Command(string command, string expected)
	{
		if (command != null)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(command + "\r\n");
			writer.Write(bytes, 0, bytes.Length);
		}
		string reply = ReadReply();
		if (expected.IndexOf(reply[0]) < 0)
		{
			throw new WebException("FTP: " + reply);
		}
		return reply;
	}

	private string ReadReply()
	{
		string reply = reader.ReadLine();
		if (reply == null || reply.Length < 3)
		{
			throw new WebException("FTP connection closed");
		}
		if (reply.Length > 3 && reply[3] == '-')
		{
			string line;
			do
			{
				line = reader.ReadLine();
			} while (line != null && !line.StartsWith(reply.Substring(0, 3) + " "));
		}
		StatusDescription = reply;
		return reply;
	}

	public void OpenData(TcpClient client)
	{
		data = client;
		data.ReceiveTimeout = Timeout;
		dataStream = data.GetStream();
	}

	public void BufferData()
	{
		MemoryStream buffer = new MemoryStream();
		dataStream.CopyTo(buffer);
		buffer.Position = 0;
		data.Close();
		dataStream = buffer;
	}

	public Stream GetResponseStream()
	{
		return dataStream;
	}

	public void Close()
	{
		try
		{
			if (data != null)
			{
				dataStream.Close();
				data.Close();
			}
			// A preliminary (1xx) reply last means the transfer's final reply is still to come.
			if (StatusDescription != null && StatusDescription.StartsWith("1"))
			{
				ReadReply();
			}
			Command("QUIT", "2");
		}
		catch (IOException)
		{
		}
		catch (WebException)
		{
		}
		finally
		{
			control.Close();
		}
	}
}
