// Stand-in for the measurement server: the wire format of its XML protocol (packets, framing, values).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml.Linq;

namespace SVServer
{
	// Builds the server's packets. Every packet ends with '\0'; long ones are split the way the client's
	// XMLPacketAssembler joins them: SOCKET_SPECIAL SOCKET_SPLIT <piece>\0 ... SOCKET_SPECIAL SOCKET_SPECIAL_END <piece>\0.
	static class Protocol
	{
		public const int ChunkSize = 8000;
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static XElement X(char type, params object[] content)
		{
			return new XElement(type.ToString(), content);
		}

		public static XElement X(string name, params object[] content)
		{
			return new XElement(name, content);
		}

		public static XAttribute A(object name, object value)
		{
			string text = value is float ? F((float)value) : value is double ? F((double)value) : Convert.ToString(value, Inv);
			return new XAttribute(name.ToString(), Clean(text ?? string.Empty));
		}

		public static string F(double value, int decimals = 3)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
			{
				value = 0;
			}
			return Math.Round(value, decimals).ToString("0.######", Inv);
		}

		// No NUL (the packet terminator) or other control characters inside a packet.
		public static string Clean(string text)
		{
			StringBuilder sb = null;
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] < ' ' && text[i] != '\t' && text[i] != '\n' && text[i] != '\r')
				{
					if (sb == null)
					{
						sb = new StringBuilder(text.Substring(0, i));
					}
				}
				else if (sb != null)
				{
					sb.Append(text[i]);
				}
			}
			return sb == null ? text : sb.ToString();
		}

		public static string ToText(XElement e)
		{
			return e.ToString(SaveOptions.DisableFormatting);
		}

		// The packets (each NUL-terminated) that carry one message.
		public static List<string> Frame(string message)
		{
			List<string> packets = new List<string>();
			if (string.IsNullOrEmpty(message))
			{
				return packets;
			}
			if (message.Length <= ChunkSize)
			{
				packets.Add(message + "\0");
				return packets;
			}
			int pos = 0;
			while (pos < message.Length)
			{
				int len = Math.Min(ChunkSize, message.Length - pos);
				if (pos + len < message.Length && char.IsHighSurrogate(message[pos + len - 1]))
				{
					len--;
				}
				bool last = pos + len >= message.Length;
				packets.Add(string.Concat(SVXml.SOCKET_SPECIAL.ToString(), (last ? SVXml.SOCKET_SPECIAL_END : SVXml.SOCKET_SPLIT).ToString(), message.Substring(pos, len), "\0"));
				pos += len;
			}
			return packets;
		}

		// The fast data packet: <D k='v' k='v' /> with one-character keys, one space between attributes and
		// values of one fixed width, so that the client's reused key buffer never keeps a longer value's tail.
		public static string DataPacket(IList<KeyValuePair<char, double>> values)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append('<').Append(SVXml.TYPE_DATA);
			foreach (KeyValuePair<char, double> kv in values)
			{
				sb.Append(' ').Append(kv.Key).Append("='").Append(Fixed(kv.Value)).Append('\'');
			}
			sb.Append(" />");
			return sb.ToString();
		}

		public static string Fixed(double value)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
			{
				value = 0;
			}
			value = Math.Max(-9999, Math.Min(99999, value));
			return value.ToString("0.000000", Inv).PadLeft(14).Substring(0, 14);
		}
	}

	// Splits the client's stream (UTF-8 XML elements one after another, no terminator) into whole elements.
	sealed class ElementSplitter
	{
		readonly StringBuilder buffer = new StringBuilder();
		int pos;
		int depth;
		int start = -1;
		bool inTag;
		bool closingTag;
		char quote;

		public void Append(char[] chars, int count)
		{
			buffer.Append(chars, 0, count);
		}

		public string Next()
		{
			while (pos < buffer.Length)
			{
				char c = buffer[pos];
				if (start < 0)
				{
					if (c == '<')
					{
						start = pos;
						depth = 0;
					}
					else
					{
						pos++;
						continue;
					}
				}
				if (inTag)
				{
					if (quote != '\0')
					{
						if (c == quote)
						{
							quote = '\0';
						}
					}
					else if (c == '\'' || c == '"')
					{
						quote = c;
					}
					else if (c == '>')
					{
						inTag = false;
						bool selfClosing = buffer[pos - 1] == '/' || buffer[pos - 1] == '?';
						if (closingTag)
						{
							depth--;
						}
						else if (!selfClosing)
						{
							depth++;
						}
						if (depth <= 0)
						{
							string element = buffer.ToString(start, pos + 1 - start);
							buffer.Remove(0, pos + 1);
							pos = 0;
							start = -1;
							return element;
						}
					}
				}
				else if (c == '<')
				{
					inTag = true;
					closingTag = pos + 1 < buffer.Length ? buffer[pos + 1] == '/' : false;
					if (pos + 1 >= buffer.Length)
					{
						// wait for the next character to know the kind of tag
						inTag = false;
						return null;
					}
				}
				pos++;
			}
			return null;
		}
	}
}
