/*
 * Wraps FtpWebRequest to list a remote directory, download a file with progress and cancel, pull
 * an embedded preview image out of the head of an AVI file, and delete a file. Each public method
 * builds a request URL with _resolve, applies the shared connection settings, sends one FTP
 * command and closes the response before returning. The request, response and stream are kept in
 * shared fields that every call overwrites, so one instance should run only one operation at a
 * time. Failures are logged and reported through the return value (an empty array or false) rather
 * than thrown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System;

/// <summary>
/// Desc:FTP操作辅助类
/// </summary>
public class CustomFtp
{	
	private string host;
	private string user;
	private string pass;

	/// <summary>
	/// Shared by every operation and replaced on each call; list, download and delete set
	/// ftpRequest back to null once their response is closed.
	/// </summary>
	private FtpWebRequest ftpRequest = null;
	private FtpWebResponse ftpResponse = null;

	private Stream ftpStream = null;

	/// <summary>
	/// Chunk size for download only; the thumbnail reader uses its own 1024-byte chunks.
	/// </summary>
	private int bufferSize = 2048;

	public string root = string.Empty;

	/// <summary>
	/// Checked after each chunk in download; setting it to true stops the transfer and removes the
	/// partial local file. download resets it to false when it starts, so it must be set during the
	/// transfer.
	/// </summary>
	public bool cancelDownload;

	public CustomFtp(string hostIP, string userName, string password)
	{
		host = hostIP;
		user = userName;
		pass = password;
	}

	/// <summary>
	/// The settings are applied to the ftpRequest field, so each caller stores the new request
	/// there before calling this. Credentials are added only when a user name is given.
	/// </summary>
	private void prepareRequest (FtpWebRequest request)
	{
		//连接
		if (!string.IsNullOrEmpty (user)) {
			ftpRequest.Credentials = new NetworkCredential (user, pass);
		}
		
		//指定数据传输类型
		ftpRequest.UseBinary = true;

		ftpRequest.UsePassive = true;
		ftpRequest.KeepAlive = true;
	}

	/// <summary>
	/// 获取目录列表
	/// </summary>
	/// <param name="path"></param>
	/// <returns></returns>
	public FtpFile[] list (string path)
	{
		try {
			ftpRequest = (FtpWebRequest)FtpWebRequest.Create (_resolve (path));
			
			prepareRequest (ftpRequest);
			
			ftpRequest.Method = "LIST";
			
			ftpResponse = (FtpWebResponse)ftpRequest.GetResponse ();
			
			//4.获取到一个Stream对象，该对象包含了FTP中当前目录的目录和文件信息
			ftpStream = ftpResponse.GetResponseStream ();
			
			//5.通过一个stream相关的读取，或显示方法，来打印出FTP当前目录的目录和文件信息
			StreamReader ftpReader = new StreamReader (ftpStream);

			List<string> lines = new List<string> ();
			try {
				// Reads until the stream reports no more characters; if a read fails, the lines
				// gathered so far are still parsed.
				while (ftpReader.Peek () != -1) {
					string line = ftpReader.ReadLine ();//"-rwxrwxrwx    1 0        0         1196097 Nov 17 15:40 IMG_3275.JPG";
					lines.Add (line);
				}
				
			} catch (Exception e) {
				Debug.LogError (e.ToString ());
			}
			
			ftpReader.Close ();
			ftpStream.Close ();
			ftpResponse.Close ();
			ftpRequest = null;
			
			// One entry per raw line; entries whose line had fewer than nine fields keep a null
			// name and are removed below.
			FtpFile[] files = new FtpFile[lines.Count];
			
			int j = 0;
			foreach (string line in lines) {
				// The name is the rest of the line, spaces and all.
				string[] fields = line.Split (new char[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
				// Counts the fields seen so far. With the sample line above, field 0 gives isDir
				// false, 2 and 3 give user and group "0", 4 gives size 1196097, 5 to 7 give "Nov",
				// "17", "15:40", and 8 gives the name; field 1 is ignored.
				int i = 0;

				FtpFile f = new FtpFile ();
				files [j++] = f;
				foreach (string field in fields) {
					if (!string.IsNullOrEmpty (field)) {
						if (i == 0) {
							if (field.StartsWith ("d")) {
								f.isDir = true;
							} else {
								f.isDir = false;
							}
						}
						
						if (i == 2) {
							f.user = field;
						}
						if (i == 3) {
							f.group = field;
						}
						if (i == 4) {
							// A size field that is not a number throws here, and the outer catch
							// turns the whole listing into an empty array.
							f.size = long.Parse (field);
						}
						if (i == 5) {
							f.month = field;
						}
						if (i == 6) {
							f.day = field;
						}
						if (i == 7) {
							f.time = field;
						}
						if (i == 8) {
							f.name = field;
							// The name is appended as is, so path must end with "/" for the result
							// to be a valid path for download or delete.
							f.path = path + field;
						}
						i++;
					}
				}
			}
			// A line that names no file (ls's "total" line, a line cut short) is left out.
			return Array.FindAll (files, f => f.name != null);
		} catch (Exception e) {
			Debug.LogError (e.ToString ());
		}

        return new FtpFile[0];
	}
	
	/// <summary>
	/// 下载文件
	/// </summary>
	/// <param name="remoteFile"></param>
	/// <param name="localFile"></param>
	public bool download (FtpFile file, string localFile, Action<long,long> callback)
	{
		// Records any exception, so a broken transfer returns false even though the partial file
		// stays on disk.
		bool failed = false;
		try {
			Debug.Log ("下载文件: " + file.name);
			cancelDownload = false;
			ftpRequest = (FtpWebRequest)FtpWebRequest.Create (_resolve (file.path));
			
			prepareRequest (ftpRequest);
			
			//指定执行什么命令
			ftpRequest.Method = "RETR";
			
			ftpResponse = (FtpWebResponse)ftpRequest.GetResponse ();
			
			ftpStream = ftpResponse.GetResponseStream ();
			
			// FileMode.Create overwrites an existing local file.
			FileStream localfs = new FileStream (localFile, FileMode.Create); 
			
			byte[] buffer = new byte[bufferSize]; 
			int   readlen   =   ftpStream.Read (buffer, 0, bufferSize); 
			// Counts the first chunk at once; the callback first runs after the second read, and
			// it runs once more after the final zero-length read.
			long downloaded = readlen;
			try {
				while (readlen > 0) {
					localfs.Write (buffer, 0, readlen); 
					readlen   =   ftpStream.Read (buffer, 0, bufferSize); 
					downloaded += readlen;
					if (callback != null) {
						// Receives bytes so far and the size taken from the listing, so the
						// percentage is only right when file came from list.
						callback (downloaded, file.size);
					}
					if (cancelDownload)
					{
						// Closed first: an open file cannot be deleted where files are locked.
						localfs.Close ();
						if (File.Exists (localFile))
						{
							File.Delete (localFile);
						}
						break;
					}
				} 
				
			} catch (Exception e) {
				Debug.LogError (e.ToString ());
				failed = true;
			}
			
			localfs.Close ();
			ftpStream.Close ();
			ftpResponse.Close ();
			ftpRequest = null;	
		} catch (Exception e) {
			Debug.LogError (e.ToString ());
			failed = true;
		}
		// False when cancelled or after any exception; true only when the stream ran to its end.
		if (cancelDownload || failed)
		{
			return false;
		}
		return true;
	}

    /// <summary>
    /// Reads the bytes as a little-endian number: buf[0] is the lowest byte. For {0x01, 0x02, 0x00,
    /// 0x00} the loop yields 0x0201, which is 513.
    /// </summary>
    private long bufferToLong(byte[] buf)
    {
        long result = 0;

        for (int i = buf.Length - 1; i >= 0; --i)
        {
            result <<= 8;
            result |= buf[i] & 0xFF;
        }

        return result;
    }

    /// <summary>
    /// Streams an AVI file and stops as soon as a preview image found in its first 300 KB has been
    /// written to localFile. For any other name, or if the image is not found before the stream
    /// ends, nothing is written. Errors are logged and not returned.
    /// </summary>
    public void tryToDownloadThumbnail(FtpFile file, string localFile)
    {
        try
        {
            ftpRequest = (FtpWebRequest)FtpWebRequest.Create(_resolve(file.path));

            prepareRequest(ftpRequest);

            //指定执行什么命令
            ftpRequest.Method = "RETR";

            ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();

            ftpStream = ftpResponse.GetResponseStream();

            byte[] bytes = new byte[1024];
            // Holds the start of the file; the marker search and the preview copy only look inside
            // this buffer.
            byte[] dataBuffer = new byte[1024 * 300];

            long received = 0;

            /** 读取FTP流的字节大小*/
            int readlen = 0;


            byte[] sizeBytes = new byte[4];
            long thumbnailSize = 0;

            try
            {
                while ((readlen = ftpStream.Read(bytes, 0, bytes.Length)) > 0)
                {
                    // The extension check is case-sensitive beyond these two spellings, so a name
                    // like "x.Avi" is skipped.
                    if (file.name.EndsWith("AVI") || file.name.EndsWith("avi"))
                    {
                        // Copying stops once 299 KB have been received, so a preview must lie
                        // within the start of the file.
                        if (received < dataBuffer.Length - 1024)
                        {


                            if (received + readlen <= dataBuffer.Length)
                            {
                                //将字节 赋值到文件 读取的缓存区
                                System.Buffer.BlockCopy(bytes, 0, dataBuffer, (int)received, readlen);
                            }

                            // The marker search waits until at least one full 1024-byte chunk has
                            // arrived, then reruns over the whole buffer on each later chunk.
                            if (received >= 1024)
                            {
                                int sizeBytesIndex = -1;
                                //查找 文件大小
                                for (int i = 3; i < dataBuffer.Length; i++)
                                {
                                    // Looks for a fixed four-byte marker; sizeBytesIndex points at
                                    // the byte just after it.
                                    if (dataBuffer[i - 3] == (byte)0x30 && dataBuffer[i - 2] == (byte)0x30 && dataBuffer[i - 1] == (byte)0x64 && dataBuffer[i] == (byte)0x63)
                                    {
                                        sizeBytesIndex = i + 1;
                                        break;
                                    }
                                }

                                //当存在截取单位
                                if (sizeBytesIndex != -1)
                                {
                                    System.Buffer.BlockCopy(dataBuffer, sizeBytesIndex, sizeBytes, 0, 4);
                                    // The four bytes after the marker give the preview length,
                                    // read little-endian.
                                    thumbnailSize = bufferToLong(sizeBytes);
                                }

                                // Waits for the preview bytes plus another 1024 bytes to have
                                // arrived before extracting, so a later chunk must come in after
                                // the image is complete.
                                if (thumbnailSize > 0 && received >= sizeBytesIndex + thumbnailSize + 1024)
                                {

                                    byte[] thumbnailBytes = new byte[thumbnailSize];//缩略图字节

                                    //缩略图信息复制到缩略图字节

                                    if (thumbnailSize + sizeBytesIndex + 4 <= dataBuffer.Length)
                                    {
                                        // The image data starts after the four length bytes; if it
                                        // would run past the buffer, the zero-filled array is
                                        // written instead.
                                        System.Buffer.BlockCopy(dataBuffer, sizeBytesIndex + 4, thumbnailBytes, 0, thumbnailBytes.Length);
                                    }



                                    //写入缩略图
                                    FileStream localfs = new FileStream(localFile, FileMode.Create);
                                    localfs.Write(thumbnailBytes, 0, thumbnailBytes.Length);
                                    localfs.Flush();
                                    localfs.Close();

                                    Debug.Log("保存预览图完成");
                                    break;
                                }
                            }

                        }
                    }
                    else
                    {
                        // Non-AVI files end the read after the first chunk.
                        Debug.Log("图片跳过下载预览");
                        break;
                    }

                    // Updated after the chunk is handled, so the checks above see the count from
                    // before this chunk.
                    received += readlen;
                }




            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }



            ftpStream.Close();
            ftpResponse.Close();
            ftpRequest = null;
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }
	
	/// <summary>
	/// 解析地址
	/// </summary>
	/// <param name="path"></param>
	/// <returns></returns>
	private string _resolve (string path)
	{
		return host + "/" + path;
	}
	
	/// <summary>
	/// 删除文件
	/// </summary>
	/// <param name="fileName"></param>
	public bool delete (string deleteFile)
	{
		Debug.Log ("删除文件: " + deleteFile);
		try {
			// Uses the same connection settings as prepareRequest, set inline here.
			ftpRequest = (FtpWebRequest)FtpWebRequest.Create (_resolve (deleteFile));
			//连接
			if (!string.IsNullOrEmpty (user)) {
				ftpRequest.Credentials = new NetworkCredential (user, pass);
			}
			
			//指定数据传输类型
			ftpRequest.UseBinary = true;
			
			ftpRequest.UsePassive = true;
			ftpRequest.KeepAlive = true;
			
			ftpRequest.Method = "DELE";
			
			// GetResponse throws a WebException when the server refuses the delete, which leads to
			// the false return.
			ftpResponse = (FtpWebResponse)ftpRequest.GetResponse ();
			
			ftpResponse.Close ();
			
			ftpRequest = null;
			return true;
		} catch (Exception e) {
			Debug.LogError (e.ToString ());
		}
		return false;
	}

}
