/*
 * One entry of an FTP directory listing, as CustomFtp.list parses it.
 */
public class FtpFile
{
	public bool isDir;
	public string user;
	public string group;
	public long size;
	public string month;
	public string day;
	public string time;
	public string name;
	public string path;
}
