/*
 * Tests CustomFtp against the fixture's local FTP server. A seeded 5000-byte photo is written
 * straight into the served folder, then listed, downloaded with progress and deleted through the
 * client. Each step is checked against the file system.
 */
using System;
using System.IO;
using Xunit;

public class CustomFtpTests : IClassFixture<FtpFixture>
{
	readonly FtpFixture server;

	public CustomFtpTests(FtpFixture server)
	{
		this.server = server;
	}

	[Fact]
	public void ListsDownloadsAndDeletesTheCardsFiles()
	{
		// The remote file lives under the fixture's root, so the DCIMA folder seen over FTP is
		// this folder on disk.
		string remote = Path.Combine(server.Root, "DCIMA", "IMG_0001.JPG"), local = Path.GetTempFileName();
		var photo = new byte[5000];
		new Random(1).NextBytes(photo);
		Directory.CreateDirectory(Path.GetDirectoryName(remote));
		File.WriteAllBytes(remote, photo);
		var ftp = new CustomFtp(App.JL_FTP_ADDRESS, App.JL_FTP_USER, App.JL_FTP_PASS);

		var file = Assert.Single(ftp.list("DCIMA/"), f => f.name == "IMG_0001.JPG");
		Assert.False(file.isDir);
		Assert.Equal(5000, file.size);
		Assert.Equal("DCIMA/IMG_0001.JPG", file.path);
		long received = 0;
		// The callback keeps only the last reported count, which must reach the full 5000 bytes.
		Assert.True(ftp.download(file, local, (done, total) => received = done));
		Assert.Equal(photo, File.ReadAllBytes(local));
		Assert.Equal(5000, received);
		ftp.delete(file.path);
		Assert.False(File.Exists(remote));
		Assert.DoesNotContain(ftp.list("DCIMA/"), f => f.name == "IMG_0001.JPG");
		File.Delete(local);
	}
}
