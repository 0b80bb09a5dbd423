namespace DeployLX.Licensing.v3
{
	using System;
	using System.Net;
	using System.Xml;
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Configuration;
	using System.Net.Sockets;
	using System.ComponentModel.Design;
	using System.Windows.Forms;

    /// <summary>
    /// Validation limit that checks the system clock against one or more NTP time servers.
    /// </summary>
	[Serializable]
    internal class TimeServerLimit : Limit
	{
        /// <summary>
        /// Seconds. 1200 is 20 minutes, the value ReadFromXml assumes when the attribute is absent
        /// and WriteToXml leaves out.
        /// </summary>
        private int _allowedDifference = 1200;

        /// <summary>
        /// Gets a description of the limit
        /// </summary>
		public override string Description
		{
			get
			{
				return LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒽᓒᓖᓎᒼᓎᓛᓟᓎᓛᒵᓒᓖᓒᓝᒭᓎᓜᓌᓛᓒᓙᓝᓒᓘᓗ"), new object[0]);
			}
		}

	    /// <summary>
		/// Gets the name of the limit
		/// </summary>
		public override string Name
		{
			get
			{
				return StringDecoder.Decode("ᒽᓒᓖᓎᒼᓎᓛᓟᓎᓛ");
			}
		}
		
		private static readonly string[] _ntpServers = new string [] 
		{
            StringDecoder.Decode("ᓝᓒᓖᓎᒖᓊᒗᓗᓒᓜᓝᒗᓐᓘᓟ"),
            StringDecoder.Decode("ᓝᓒᓖᓎᒖᓋᒗᓗᓒᓜᓝᒗᓐᓘᓟ"),
            StringDecoder.Decode("ᓝᓒᓖᓎᒖᓊᒗᓝᓒᓖᓎᓏᓛᓎᓚᒗᓋᓕᓍᓛᓍᓘᓌᒗᓐᓘᓟ"),
            StringDecoder.Decode("ᓝᓒᓖᓎᒖᓋᒗᓝᓒᓖᓎᓏᓛᓎᓚᒗᓋᓕᓍᓛᓍᓘᓌᒗᓐᓘᓟ"),
            StringDecoder.Decode("ᓝᓒᓖᓎᒖᓌᒗᓝᓒᓖᓎᓏᓛᓎᓚᒗᓋᓕᓍᓛᓍᓘᓌᒗᓐᓘᓟ"),
            StringDecoder.Decode("ᓞᓝᓌᓗᓒᓜᓝᒗᓌᓘᓕᓘᓛᓊᓍᓘᒗᓎᓍᓞ"),
            StringDecoder.Decode("ᓝᓒᓖᓎᒗᓗᓒᓜᓝᒗᓐᓘᓟ"),
            StringDecoder.Decode("ᓝᓒᓖᓎᒖᓗᓠᒗᓗᓒᓜᓝᒗᓐᓘᓟ"),
            StringDecoder.Decode("ᓗᓒᓜᓝᒚᒗᓍᓊᓝᓞᓖᒗᓌᓘᓖ"),
            StringDecoder.Decode("ᓗᓒᓜᓝᒚᒗᓍᓌᒗᓐᓕᓊᓜᓜᓎᓢᒗᓌᓘᓖ"),
            StringDecoder.Decode("ᓗᓒᓜᓝᒚᒗᓗᓢᒗᓐᓕᓊᓜᓜᓎᓢᒗᓌᓘᓖ"),
            StringDecoder.Decode("ᓗᓒᓜᓝᒚᒗᓜᓓᒗᓐᓕᓊᓜᓜᓎᓢᒗᓌᓘᓖ"),
            StringDecoder.Decode("ᓗᓒᓜᓝᒚᒗᓊᓘᓕᒖᓌᓊᒗᓝᓛᓞᓝᓒᓖᓎᒗᓌᓘᓖ"),
            StringDecoder.Decode("ᓗᓒᓜᓝᒚᒗᓊᓘᓕᒖᓟᓊᒗᓝᓛᓞᓎᓝᓒᓖᓎᒗᓌᓘᓖ")
        };

        /// <summary>
        /// Gets the allowed difference between the system clock and the NTP server time (in seconds)
        /// </summary>
		public int GetAllowedDifference()
		{
			return _allowedDifference;
		}

        /// <summary>
        /// Sets the allowed difference between the system clock and the NTP server time (in seconds)
        /// </summary>
		public void SetAllowedDifference(int value)
		{
			this.CheckReadOnly();
			// Values below 5 seconds are rejected.
			SecurityChecks.ThrowIfLess (value, 5, StringDecoder.Decode("ᒪᓕᓕᓘᓠᓎᓍᒭᓒᓏᓏᓎᓛᓎᓗᓌᓎ"));

			if (_allowedDifference != value)
			{
				_allowedDifference = value;
				this.FireChanged (StringDecoder.Decode("ᒪᓕᓕᓘᓠᓎᓍᒭᓒᓏᓏᓎᓛᓎᓗᓌᓎ"));
			}
		}

        private StringCollection _addresses = new StringCollection();
        
        /// <summary>
        /// Gets the collection of NTP time servers that will be checked (defaults to international time servers)
        /// </summary>
		public StringCollection GetAddresses()
		{
			return _addresses;
		}

        /// <summary>
        /// Validates the current limit settings within the context specified.
        /// </summary>
        /// <param name="context">A context object that defines the limit's validation context.</param>
        /// <returns>The result of the validation.</returns>
		public override ValidationResult Validate (LicenseContext context)
		{
			// QueryClockSkew returns Int32.MaxValue when no server answers, which always exceeds
			// the allowance, so an unreachable network fails validation.
			if (this.QueryClockSkew (context) > _allowedDifference)
				return context.ReportError (StringDecoder.Decode("ᒮᓈᒬᓕᓘᓌᓔᓀᓛᓘᓗᓐ"), this, new object[0]);

			return base.Validate(context);
		}

		/// <summary>
		/// Used when V3 limits are deserialized from Xml
		/// </summary>
		/// <param name="reader">An XmlReader object</param>
		/// <returns>True if the limit is read properly from the Xml stream</returns>
		protected override bool ReadFromXml(XmlReader reader)
		{
			// Cleared first so that reading again replaces the server list instead of adding to
			// it.
			_addresses.Clear();

			string key = reader.GetAttribute(StringDecoder.Decode("ᓊᓕᓕᓘᓠᓎᓍᒭᓒᓏᓏᓎᓛᓎᓗᓌᓎ"));
			
			if (key != null)
			{
				_allowedDifference = ValueConverter.ParseInt32(key);
			}
			else
			{
				_allowedDifference = 1200;
			}

			if (reader.IsEmptyElement)
			{
				reader.Read();
				return true;
			}

			reader.Read();

			while (!reader.EOF)
			{
				if (reader.IsStartElement())
				{
					string name = reader.Name;

					if (name == StringDecoder.Decode("ᒼᓎᓛᓟᓎᓛ"))
					{
						key = reader.GetAttribute(StringDecoder.Decode("ᓊᓍᓍᓛᓎᓜᓜ"));
						
						if (key == null)
							return false;

						this._addresses.Add (ValueConverter.HtmlDecodeText(key));
						reader.Read();
					}
					else if (name == StringDecoder.Decode("ᒵᓒᓖᓒᓝ"))
					{
						if (!ReadExtendedSettings (reader))
							return false;
					}
					else
					{
						reader.Skip();
					}
				}
				else
				{
					reader.Read();
					break;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Used when a V3 limit needs to be serialized to an Xml format
		/// </summary>
		/// <param name="writer">An XmlWriter object</param>
        /// <param name="signing">A license signing handler</param>
		/// <returns>True if written successfully</returns>
		protected override bool WriteToXml(XmlWriter writer, LicenseSigner signing)
		{
			// The default is omitted so the written XML round-trips through ReadFromXml's
			// fallback.
			if (_allowedDifference != 1200)
				writer.WriteAttributeString (StringDecoder.Decode("ᓊᓕᓕᓘᓠᓎᓍᒭᓒᓏᓏᓎᓛᓎᓗᓌᓎ"), _allowedDifference.ToString());

			foreach (string server in _addresses)
			{
				writer.WriteStartElement (StringDecoder.Decode("ᒼᓎᓛᓟᓎᓛ"));
				writer.WriteAttributeString (StringDecoder.Decode("ᓊᓍᓍᓛᓎᓜᓜ"), ValueConverter.HtmlEncodeText(server));
				writer.WriteEndElement();
			}

			return true;
		}

		/// <summary>
		/// Internally checks to verify whether or not the clock and the server are within a certain difference
		/// </summary>
		/// <param name="context">The validation context</param>
		/// <returns>The amount of time difference between the NTP server(s) and the system clock (in seconds)</returns>
		protected int QueryClockSkew (LicenseContext context)
		{
			// Configured addresses replace the built-in list entirely; the built-ins are used only
			// when none are set.
			IEnumerable servers = _addresses.Count != 0 ? (IEnumerable)_addresses : TimeServerLimit._ntpServers;

			// Only the first 48 bytes form the NTP header; the rest stay zero.
			byte[] bytes = new byte[52];

			// Setting the Leap Indicator, Version Number and Mode values for a client
			bytes[0] = 0x1B; // 00 011 011

			bool reported = false;

			// The first server that answers decides the result, and a failure moves on to the
			// next.
			foreach (string server in servers)
			{
				using (UdpClient client = new UdpClient())
				{
					try
					{
						IPHostEntry entry = Dns.Resolve (server);
						// Only the first resolved address is tried, on NTP port 123.
						IPEndPoint endPoint = new IPEndPoint(entry.AddressList[0], 123);
						client.Connect (endPoint);

						// Receive replaces bytes with the reply buffer, so the request is rebuilt
						// for each server.
						Array.Clear (bytes, 0, bytes.Length);
						bytes[0] = 0x1B;

						DateTime move = context.GetExpiryDate();

						// The send time goes in the transmit field at offset 40, and the server
						// echoes it back at offset 24.
						SetBytes(bytes, 40, move);

						client.Send (bytes, bytes.Length);
						bytes = client.Receive (ref endPoint);

						client.Close();
				
						DateTime dd = context.GetExpiryDate();
				
						double server_time = ToMilliseconds(bytes, 40);
						double transmit_time = ToMilliseconds(bytes, 32);
						double origin_time = ToMilliseconds(bytes, 24);

						// Offset = T3 − T1 − ((T4 − T1) − (T3 − T2)) / 2, with T2 at offset 32 and
						// T3 at offset 40. Example: T1 0, T2 = T3 = 10000 ms, T4 200 ms gives 9900
						// ms, reported as 9. Negative skews round away from zero: −9.9 s gives 10.
						double system_clock_time = server_time - origin_time - ((dd - move).TotalMilliseconds - (server_time - transmit_time)) / 2;
						
						return (int)Math.Abs(Math.Floor (system_clock_time / 1000));
					}
					catch (Exception e)
					{
						// IsNetworkFailure is consulted until it first returns true, and not again
						// for later servers.
						if (!reported && ValueConverter.IsNetworkFailure (e, context))
							reported = true;
					}
				}
			}

            return Int32.MaxValue;
		}

		private static void SetBytes(byte[] buffer, int index, DateTime time)
		{
			// NTP counts from 1 January 1900. The value is split into whole seconds and a 32-bit
			// binary fraction.
			double milli = (time - new DateTime(1900, 1, 1)).TotalMilliseconds;

			ulong intpart = (ulong)(milli / 1000);
			// Example: 500 ms becomes 0x80000000.
			ulong fractpart = (ulong)((milli % 1000) * 0x100000000L / 1000);

			// Big-endian, most significant byte first, as in the NTP wire format.
			buffer[index + 3] = (byte)(intpart & 0xFF);
			buffer[index + 2] = (byte)((intpart & 0xFF00) >> 8);
			buffer[index + 1] = (byte)((intpart & 0xFF0000) >> 16);
			buffer[index] = (byte)((intpart & 0xFF000000) >> 24);

			buffer[index + 7] = (byte)(fractpart & 0xFF);
			buffer[index + 6] = (byte)((fractpart & 0xFF00) >> 8);
			buffer[index + 5] = (byte)((fractpart & 0xFF0000) >> 16);
			buffer[index + 4] = (byte)((fractpart & 0xFF000000) >> 24);
		}

		private static double ToMilliseconds(byte[] buffer, int index)
		{
			ulong intpart = 0, fractpart = 0;
      
			// The uint cast keeps the 32-bit pattern unsigned before it widens to ulong.
			intpart = ((uint) ((buffer[index    ] << 24) | 
				(buffer[index + 1] << 16) | 
				(buffer[index + 2] <<  8) | 
				buffer[index + 3]));  
        
			fractpart = (uint) ((buffer[index + 4] << 24) | 
				(buffer[index + 5] << 16) | 
				(buffer[index + 6] <<  8) | 
				 buffer[index + 7]);  
        
			// Integer division truncates the fraction to whole milliseconds: 0x80000000 gives 500.
			return intpart * 1000 + (fractpart * 1000) / 0x100000000L;
		}

		/// <summary>
		/// Returns the <see cref="PeekResult"/> state of a particular limit
		/// </summary>
		/// <param name="context">The validation context</param>
		/// <returns>An enumeration value indicating the state of the limit.</returns>
		public override PeekResult Peek(LicenseContext context)
		{
			return 0;
		}
	}
}
