/*
 * The control channels shared by the control screens and the simulator. data is the frame sent
 * to the drone: HEAD, AIL, ELE, THR, RUDD, FLAG, the XOR of those five, END.
 */
public class SYSAREN_Protocol
{
	private static SYSAREN_Protocol instance;
	public static SYSAREN_Protocol Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new SYSAREN_Protocol();
			}
			return instance;
		}
	}

	public byte HEAD = 0x66;
	public byte END = 0x99;

	public byte AIL = 128;
	public byte ELE = 128;
	public byte THR = 0;
	public byte RUDD = 128;
	public byte FLAG = 0;

	public byte[] data
	{
		get
		{
			return new byte[] { HEAD, AIL, ELE, THR, RUDD, FLAG, (byte)(AIL ^ ELE ^ THR ^ RUDD ^ FLAG), END };
		}
	}
}
