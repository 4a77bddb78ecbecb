/*
 * The byte cipher of the device and app verification: each byte b becomes (b ^ key1) + key2,
 * and Decrypt undoes it.
 */
public class Cipher
{
	private byte key1;
	private byte key2;

	public Cipher(byte key1, byte key2)
	{
		this.key1 = key1;
		this.key2 = key2;
	}

	public byte[] Encrypt(byte[] data)
	{
		byte[] result = new byte[data.Length];
		for (int i = 0; i < data.Length; i++)
		{
			result[i] = (byte)((data[i] ^ key1) + key2);
		}
		return result;
	}

	public byte[] Decrypt(byte[] data)
	{
		byte[] result = new byte[data.Length];
		for (int i = 0; i < data.Length; i++)
		{
			result[i] = (byte)((byte)(data[i] - key2) ^ key1);
		}
		return result;
	}
}
