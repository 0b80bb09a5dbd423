using System;
using System.Collections;
using System.IO;
using System.Text;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// The kinds of message between FloatingLicenseClient and a floating license server.
	/// </summary>
	internal enum NetworkMessageType
	{
		/// <summary>Asks the server to check a license out.</summary>
		Validate = 1,
		/// <summary>Renews a checked-out license; also finds servers.</summary>
		Renew = 2,
		/// <summary>The server's answer.</summary>
		Reply = 3
	}

	/// <summary>
	/// One UDP message of the floating license protocol: a type, named string values, a payload
	/// and a signature. ToBytes writes it as: type, value count, each name and value, payload
	/// length and bytes, signature length and bytes (BinaryWriter, UTF-8 strings).
	/// </summary>
	internal sealed class NetworkMessage
	{
		private NetworkMessageType _type;
		private readonly Hashtable _values = new Hashtable();
		private byte[] _payload;
		private byte[] _signature;

		/// <summary>
		/// Creates an empty message of a kind.
		/// </summary>
		public NetworkMessage(NetworkMessageType type)
		{
			_type = type;
		}

		/// <summary>
		/// The named values.
		/// </summary>
		public IDictionary Values
		{
			get { return _values; }
		}

		/// <summary>
		/// The payload, or null.
		/// </summary>
		public byte[] Payload
		{
			get { return _payload; }
			set { _payload = value; }
		}

		/// <summary>
		/// The signature, or null.
		/// </summary>
		public byte[] Signature
		{
			get { return _signature; }
			set { _signature = value; }
		}

		/// <summary>
		/// The message as bytes; the signature covers this form with no signature set.
		/// </summary>
		public byte[] ToBytes()
		{
			using(MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				writer.Write((int)_type);
				writer.Write(_values.Count);
				ArrayList keys = new ArrayList(_values.Keys);
				keys.Sort();
				foreach(string key in keys)
				{
					writer.Write(key);
					writer.Write(Convert.ToString(_values[key], System.Globalization.CultureInfo.InvariantCulture));
				}
				WriteBlock(writer, _payload);
				WriteBlock(writer, _signature);
				writer.Flush();
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Reads a message written by ToBytes.
		/// </summary>
		public static NetworkMessage FromBytes(byte[] data, int length)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(data, 0, length, false), Encoding.UTF8);
			NetworkMessage message = new NetworkMessage((NetworkMessageType)reader.ReadInt32());
			int count = reader.ReadInt32();
			for(int index = 0; index < count; index++)
			{
				string key = reader.ReadString();
				message._values[key] = reader.ReadString();
			}
			message._payload = ReadBlock(reader);
			message._signature = ReadBlock(reader);
			return message;
		}

		private static void WriteBlock(BinaryWriter writer, byte[] block)
		{
			if(block == null)
			{
				writer.Write(-1);
				return;
			}
			writer.Write(block.Length);
			writer.Write(block);
		}

		private static byte[] ReadBlock(BinaryReader reader)
		{
			int length = reader.ReadInt32();
			if(length < 0) return null;
			return reader.ReadBytes(length);
		}
	}

	/// <summary>
	/// The answer to a checkout request.
	/// </summary>
	internal enum aJ
	{
		/// <summary>No license was checked out.</summary>
		NotValidated = 0,
		/// <summary>A license was checked out.</summary>
		Validated = 1,
		/// <summary>The server has no free license.</summary>
		Denied = 2
	}

	/// <summary>
	/// What the search for a floating license server found.
	/// </summary>
	internal enum aK
	{
		/// <summary>No server answered.</summary>
		NoMachinesFound = 0,
		/// <summary>A server answered.</summary>
		ServerFound = 1,
		/// <summary>An answer's signature was wrong.</summary>
		InvalidReply = 2
	}

	/// <summary>
	/// The status reported by FloatingLicenseClient.
	/// </summary>
	internal sealed class aM : EventArgs
	{
		private readonly aK _status;
		private readonly aJ _result;

		/// <summary>
		/// Creates the status for a search result and a checkout answer.
		/// </summary>
		public aM(aK status, aJ result)
		{
			_status = status;
			_result = result;
		}

		/// <summary>
		/// What the search found.
		/// </summary>
		public aK Status
		{
			get { return _status; }
		}

		/// <summary>
		/// The checkout answer.
		/// </summary>
		public aJ Result
		{
			get { return _result; }
		}
	}

	/// <summary>
	/// Handles a status of FloatingLicenseClient.
	/// </summary>
	internal delegate void aL(object sender, aM e);
}
