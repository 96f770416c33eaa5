// Stand-in for the video client program (its packetParser, PTZ and PTZInterface namespaces): only what 001_Domination calls.
using System;

namespace packetParser
{
	public enum ErrorCodes
	{
		Success = 0,
		InvalidHost = 1,
		InvalidSourceNo = 2
	}

	/// <summary>Packet type codes of the video frames a server sends; anything else is not video.</summary>
	public enum PacketType
	{
		modJpeg = 4, stdJpeg = 13, IFrame = 20, DeltaFrame = 21,
		ArecontIFrame = 27, ArecontDeltaFrame = 28,
		DahuaIFrame = 29, DahuaDeltaFrame = 30, DahuaInvertedIFrame = 32,
		DahuaIFrameNew = 35, DahuaDeltaFrameNew = 36
	}

	public static class PacketTypeHelper
	{
		public static bool IsVideo(PacketType type) => Enum.IsDefined(typeof(PacketType), type);
	}

	public enum EEventType
	{
		ET_MACROS = 1
	}

	public struct SEvent
	{
		public EEventType et;
		public int macros_id;
		public int event_arg;
	}

	public struct SMacrosHeader
	{
		public int macros_id;
		public string caption;
	}

	public class PTZ3CommandsPacket
	{
		public int CamNo;
		public byte[] data;
		public int dataLegth;
	}

	/// <summary>Keeps the program's protected constants as they were handed over.</summary>
	public static class ProtectedConsts
	{
		public static byte[] Consts { get; private set; }

		public static void Deserialize(byte[] consts) => Consts = consts;
	}
}

namespace PTZ
{
	public enum ProtocolType
	{
		NONE,
		PELCO_D,
		PELCO_P
	}

	public interface IPTZ
	{
		ProtocolType Type { get; }
	}

	/// <summary>A camera's PTZ protocol as its server names it.</summary>
	public class Протокол : IPTZ
	{
		public Протокол(ProtocolType type) { Type = type; }
		public ProtocolType Type { get; }
	}
}

namespace PTZInterface
{
	public enum PTZCommands
	{
		EXECUTE
	}

	public class PTZCommand
	{
		public readonly PTZCommands Command;
		public readonly string Text;

		public PTZCommand(PTZCommands command, string text, int arg1, int arg2)
		{
			Command = command;
			Text = text;
		}
	}
}
