/*
 * Builds text requests for a TCP server and returns the server's trimmed reply, with one public
 * static method per kind of request. Each public method starts its message with a fixed command
 * string from Messages, then appends labelled fields joined by one shared delimiter string, and
 * passes the text to sendTcpMsg. The labelled fields include the lowercased product name, alias,
 * quantity, solution, keys and lists. sendTcpMsg calls loadConfig before every connection, so the
 * shared static Port is re-read from an XML file each time and otherwise falls back to 3000. Each
 * method reads the reply in its own way: any non-empty text, an exact match with one shared reply
 * string, or text parsed as a number or a date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace Embedded
{
	internal class RemoteGateway
	{
		#region Parameter

		private const char TagSeparator = '§';
		/// <summary>
		/// Internal so other classes can use it; QueryDate below does not use it and parses with a
		/// pattern taken from Messages.
		/// </summary>
		internal const string DateFormat = "dd.MM.yyyy";

		/// <summary>
		/// Shared by every request. loadConfig rewrites it before each connection, so a value
		/// assigned from outside lasts only until the next request.
		/// </summary>
		public static int Port = 3000;

		#endregion

		#region Private Methods

		/// <summary>
		/// Resets Port to 3000 first, so a missing file or unreadable content gives the default
		/// rather than a value left from an earlier call. If several nodes match the selection,
		/// each one overwrites Port and the last node that parses wins. If a later node fails to
		/// parse, Port keeps the value from the node before it, because the exception ends the loop
		/// and is swallowed.
		/// </summary>
		private static void loadConfig()
		{
			Port = 3000;
			try
			{
				// The file sits under the machine-wide common program files folder, in a subfolder
				// and file whose names both come from Messages.
				string filename = Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
					Messages.GetString(8200),
					Messages.GetString(8480));

				if (File.Exists(filename))
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(filename);
					foreach (XmlNode node in doc.SelectNodes(Messages.GetString(8511)))
					{
						Port = int.Parse(node.InnerText);
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Opens a new connection for each message, writes the whole message as UTF-8 and reads the
		/// reply. Exceptions from connect, write or read are not caught here, so they reach the
		/// public caller. An empty or null address is replaced with a default host taken from
		/// Messages.
		/// </summary>
		private static string sendTcpMsg(string szServerAddress, string szMsg)
		{
			loadConfig();

			string szResult = string.Empty;
			if (string.IsNullOrEmpty(szServerAddress))
			{
				szServerAddress = Messages.GetString(1);
			}
			int bytesRead = 0;
			using (TcpClient client = new TcpClient())
			{
				client.NoDelay = true; // Set this to disable Nagle's delay of 200ms
				client.Connect(szServerAddress, Port);
				using (NetworkStream serverStream = client.GetStream())
				{
					UTF8Encoding enc = new UTF8Encoding();

					byte[] outStream = enc.GetBytes(szMsg);
					serverStream.Write(outStream, 0, outStream.Length);
					serverStream.Flush();

					byte[] inStream = new byte[4096];
					// One Read returns whatever bytes have arrived so far, up to 4096, and the
					// reply is decoded from this single read. If the server closes the connection
					// without sending anything, 0 bytes are read and the reply is an empty string.
					bytesRead = serverStream.Read(inStream, 0, 4096);
					szResult = enc.GetString(inStream, 0, bytesRead);
					serverStream.Close();
					client.Close();
				}
			}
			// Trimming strips surrounding whitespace, such as a trailing newline. This lets
			// callers compare the reply with a fixed string or parse it as a number.
			return szResult.Trim();
		}

		#endregion

		#region Server Public Methods

		/// <summary>
		/// Only checks that a TCP connect succeeds on the configured port; no message is sent.
		/// Unlike sendTcpMsg, it does not replace an empty address with the default host. Any
		/// exception, including one caused by a bad address, returns false.
		/// </summary>
		public static bool IsHostReachable(string szServerAddress)
		{
			bool result = true;
			try
			{
				loadConfig();

				TcpClient client = new TcpClient();
				using (client)
				{
					client.NoDelay = true; // Set this to disable Nagle's delay of 200ms
					client.Connect(szServerAddress, Port);

					result = client.Connected;
				}
			}
			catch
			{
				return false;
			}
			return result;
		}

		/// <summary>
		/// Success means only that the server sent back some non-empty reply; the content of the
		/// reply is not checked. The last field, nameOfKey, has no trailing delimiter.
		/// </summary>
		public static bool SubmitRecord(string szProduct, string szUserAlias, int quantity, int solution, string hardwareKey, string nameOfKey, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(8552);
			// The product is lowercased, so "MyApp" and "myapp" produce the same message. A null
			// product throws before any connection is opened.
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8654) + hardwareKey + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8673) + nameOfKey;

			return !string.IsNullOrEmpty(sendTcpMsg(szServerAddress, szMsg));
		}

		/// <summary>
		/// Returns the raw trimmed reply to a message carrying only product and alias.
		/// </summary>
		public static string RequestStatus(string szProduct, string szUserAlias, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(8696);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias;

			return sendTcpMsg(szServerAddress, szMsg);
		}

		/// <summary>
		/// Same fields as SubmitRecord but without nameOfKey. Here the last field, hardwareKey, is
		/// followed by the delimiter.
		/// </summary>
		public static string QueryDetails(string szProduct, string szUserAlias, int quantity, int solution, string hardwareKey, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(8741);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8654) + hardwareKey + Messages.GetString(8612);

			return sendTcpMsg(szServerAddress, szMsg);
		}

		/// <summary>
		/// Sends product, alias, quantity and solution, each followed by the delimiter, and returns
		/// the reply unchanged.
		/// </summary>
		public static string QueryTotals(string szProduct, string szUserAlias, int quantity, int solution, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(8784);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString() + Messages.GetString(8612);

			return sendTcpMsg(szServerAddress, szMsg);
		}

		/// <summary>
		/// Asks the server first. Only when the reply is empty does it read a value from the
		/// current user's registry, under a path built from a Messages key, the product name and a
		/// Messages subkey. The product name is used as given here, not lowercased as it is in the
		/// message.
		/// </summary>
		public static string GetRegistryValue(string szProduct, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(8825);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower();

			string szRetValue = sendTcpMsg(szServerAddress, szMsg);
			if (string.IsNullOrEmpty(szRetValue))
			{
				try
				{
					// Each OpenSubKey returns null when that key is missing. The next call on null
					// throws, the catch below swallows it, and the empty server reply is returned.
					RegistryKey key = Registry.CurrentUser.OpenSubKey(Messages.GetString(8870), false).OpenSubKey(szProduct, false).OpenSubKey(Messages.GetString(8887), false);
					if (key != null)
					{
						// GetValue returns null when the value name is missing. ToString on null
						// then throws, which is caught, so szRetValue stays empty.
						szRetValue = key.GetValue(Messages.GetString(8894)).ToString();
					}
					key.Close();
				}
				catch { }
			}
			return szRetValue;
		}

		/// <summary>
		/// Same server-then-registry fallback and the same registry key as GetRegistryValue, but
		/// with a different command and a different value name.
		/// </summary>
		public static string GetRegistryBackupValue(string szProduct, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(8917);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower();

			string szRetValue = sendTcpMsg(szServerAddress, szMsg);
			if (string.IsNullOrEmpty(szRetValue))
			{
				try
				{
					RegistryKey key = Registry.CurrentUser.OpenSubKey(Messages.GetString(8870), false).OpenSubKey(szProduct, false).OpenSubKey(Messages.GetString(8887), false);
					if (key != null)
					{
						szRetValue = key.GetValue(Messages.GetString(8946)).ToString();
					}
					key.Close();
				}
				catch { }
			}
			return szRetValue;
		}

		/// <summary>
		/// List items are joined with a separator only between items. For example, ["a","b","c"]
		/// becomes a, sep, b, sep, c; an empty list sends an empty field, and a null list throws.
		/// </summary>
		public static string SubmitBatch(string szProduct, string szUserAlias, int quantity, int solution, List<string> listItems, string szFirstKey, string szSecondKey, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(8953);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString() + Messages.GetString(8612);

			string szList = string.Empty;
			foreach (string item in listItems)
			{
				// The separator depends on whether the joined text is non-empty, not on the item's
				// position. So ["", "b"] joins to just "b", and ["a", "", "c"] gives a, sep, sep,
				// c.
				if (!string.IsNullOrEmpty(szList))
				{
					szList += Messages.GetString(8992);
				}
				szList += item;
			}
			szMsg = szMsg + Messages.GetString(8995) + szList + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9012) + szFirstKey + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9037) + szSecondKey + Messages.GetString(8612);

			return sendTcpMsg(szServerAddress, szMsg);
		}

		/// <summary>
		/// Message layout identical to SubmitBatch; only the leading command string differs.
		/// </summary>
		public static string SubmitBatchRecords(string szProduct, string szUserAlias, int quantity, int solution, List<string> listItems, string szFirstKey, string szSecondKey, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9046);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString() + Messages.GetString(8612);

			string szList = string.Empty;
			foreach (string item in listItems)
			{
				if (!string.IsNullOrEmpty(szList))
				{
					szList += Messages.GetString(8992);
				}
				szList += item;
			}
			szMsg = szMsg + Messages.GetString(8995) + szList + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9012) + szFirstKey + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9037) + szSecondKey + Messages.GetString(8612);

			return sendTcpMsg(szServerAddress, szMsg);
		}

		/// <summary>
		/// True only when the trimmed reply equals the shared reply string exactly. The ==
		/// comparison is ordinal, so a difference in case gives false.
		/// </summary>
		public static bool IsStatusOk(string szProduct, string szFirstKey, string szSecondKey, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9095);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9012) + szFirstKey + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9037) + szSecondKey + Messages.GetString(8612);

			return sendTcpMsg(szServerAddress, szMsg) == Messages.GetString(9144);
		}

		/// <summary>
		/// Sends only the command, with no fields. As in IsStatusOk, only an exact match with the
		/// shared reply string counts as true.
		/// </summary>
		public static bool IsServerOk(string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9147);

			return sendTcpMsg(szServerAddress, szMsg) == Messages.GetString(9144);
		}

		/// <summary>
		/// The reply is discarded, but connection and I/O exceptions from sendTcpMsg still reach
		/// the caller.
		/// </summary>
		public static void SendNotice(string szProduct, string szUserAlias, int quantity, int solution, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9192);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString();

			sendTcpMsg(szServerAddress, szMsg);
		}

		/// <summary>
		/// An empty reply returns 0. A reply that is not a number makes int.Parse throw a
		/// FormatException.
		/// </summary>
		public static int QueryCount(string szProduct, string szUserAlias, int quantity, int solution, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9231);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString();

			string szRetValue = sendTcpMsg(szServerAddress, szMsg);
			if (string.IsNullOrEmpty(szRetValue))
			{
				return 0;
			}
			return int.Parse(szRetValue);
		}

		/// <summary>
		/// An empty reply returns null. Otherwise the reply is parsed with a format string from
		/// Messages under the invariant culture, and one day is subtracted. A reply that parses to
		/// the 10th of a month is returned as the 9th, and a reply that does not match the format
		/// throws.
		/// </summary>
		public static DateTime? QueryDate(string szProduct, string szUserAlias, int quantity, int solution, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9270);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString();

			string szRetValue = sendTcpMsg(szServerAddress, szMsg);
			if (string.IsNullOrEmpty(szRetValue))
			{
				return null;
			}
			CultureInfo provider = CultureInfo.InvariantCulture;
			return DateTime.ParseExact(szRetValue, Messages.GetString(9315), provider).AddDays(-1);
		}

		/// <summary>
		/// Starts at -1 so that an empty reply returns -1. When TryParse fails it sets number to 0,
		/// so a non-numeric reply returns 0, not -1.
		/// </summary>
		public static int QueryNumber(string szProduct, string szUserAlias, int quantity, int solution, string hardwareKey, string nameOfKey, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9336);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8654) + hardwareKey + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8673) + nameOfKey;

			string szRetValue = sendTcpMsg(szServerAddress, szMsg);
			int number = -1;
			if (!string.IsNullOrEmpty(szRetValue))
			{
				int.TryParse(szRetValue, out number);
			}
			return number;
		}

		/// <summary>
		/// Same field layout as SubmitRecord with its own command string. Success needs the exact
		/// shared reply string, not just any non-empty reply.
		/// </summary>
		public static bool ConfirmUpdate(string szProduct, string szUserAlias, int quantity, int solution, string hardwareKey, string nameOfKey, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9409);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8654) + hardwareKey + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8673) + nameOfKey;

			return sendTcpMsg(szServerAddress, szMsg) == Messages.GetString(9144);
		}

		/// <summary>
		/// Identical to ConfirmUpdate except for the leading command string.
		/// </summary>
		public static bool ConfirmDelete(string szProduct, string szUserAlias, int quantity, int solution, string hardwareKey, string nameOfKey, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9460);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8654) + hardwareKey + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8673) + nameOfKey;

			return sendTcpMsg(szServerAddress, szMsg) == Messages.GetString(9144);
		}

		/// <summary>
		/// Same as QueryDetails with its own command, except that hardwareKey is the last field and
		/// has no trailing delimiter.
		/// </summary>
		public static string FetchText(string szProduct, string szUserAlias, int quantity, int solution, string hardwareKey, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9511);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8654) + hardwareKey;

			return sendTcpMsg(szServerAddress, szMsg);
		}

		/// <summary>
		/// Same message layout as QueryNumber but handles the reply like QueryCount. An empty reply
		/// gives 0 and non-numeric text throws.
		/// </summary>
		public static int FetchCount(string szProduct, string szUserAlias, int quantity, int solution, string hardwareKey, string nameOfKey, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9560);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8654) + hardwareKey + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8673) + nameOfKey;

			string szRetValue = sendTcpMsg(szServerAddress, szMsg);
			if (string.IsNullOrEmpty(szRetValue))
			{
				return 0;
			}
			return int.Parse(szRetValue);
		}

		/// <summary>
		/// Sends only the command string and returns the trimmed reply text.
		/// </summary>
		public static string FetchVersion(string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9611);

			return sendTcpMsg(szServerAddress, szMsg);
		}

		/// <summary>
		/// The same message goes out over two separate connections. The first reply is discarded
		/// and only the second one decides the result.
		/// </summary>
		public static bool RegisterClient(string szField1, string szField2, string szField3, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9660);
			szMsg = szMsg + Messages.GetString(9713) + szField1 + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9744) + szField2 + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9777) + szField3;

			sendTcpMsg(szServerAddress, szMsg);
			return sendTcpMsg(szServerAddress, szMsg) == Messages.GetString(9144);
		}

		/// <summary>
		/// Field order is product, the three numbered fields, alias, quantity, solution, and then
		/// the joined list last, with no trailing delimiter.
		/// </summary>
		public static string RegisterClientDetails(string szProduct, string szUserAlias, int quantity, int solution, List<string> listItems, string szField1, string szField2, string szField3, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9806);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9713) + szField1 + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9744) + szField2 + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9777) + szField3 + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString() + Messages.GetString(8612);

			string szList = string.Empty;
			foreach (string item in listItems)
			{
				if (!string.IsNullOrEmpty(szList))
				{
					szList += Messages.GetString(8992);
				}
				szList += item;
			}
			szMsg = szMsg + Messages.GetString(8995) + szList;

			return sendTcpMsg(szServerAddress, szMsg);
		}

		/// <summary>
		/// Adds the local Environment.MachineName and Environment.UserName after the joined list,
		/// then the message text.
		/// </summary>
		public static string ReportMachineInfo(string szProduct, string szUserAlias, int quantity, int solution, List<string> listItems, string szMessage, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9857);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString() + Messages.GetString(8612);

			string szList = string.Empty;
			foreach (string item in listItems)
			{
				if (!string.IsNullOrEmpty(szList))
				{
					szList += Messages.GetString(8992);
				}
				szList += item;
			}
			szMsg = szMsg + Messages.GetString(8995) + szList + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9910) + Environment.MachineName + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9929) + Environment.UserName + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9948) + szMessage;
			// The address field is left out when the address is empty. sendTcpMsg still connects
			// to its default host in that case.
			if (!string.IsNullOrEmpty(szServerAddress))
			{
				szMsg = szMsg + Messages.GetString(9969) + szServerAddress;
			}

			return sendTcpMsg(szServerAddress, szMsg);
		}

		/// <summary>
		/// Sends the command and the message field only.
		/// </summary>
		public static string ReportPing(string szMessage, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(9994);
			szMsg = szMsg + Messages.GetString(9948) + szMessage;

			return sendTcpMsg(szServerAddress, szMsg);
		}

		/// <summary>
		/// Same layout as ReportMachineInfo with its own command, and it never adds the
		/// server-address field.
		/// </summary>
		public static string ReportMachineDetails(string szProduct, string szUserAlias, int quantity, int solution, List<string> listItems, string szMessage, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(10043);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString() + Messages.GetString(8612);

			string szList = string.Empty;
			foreach (string item in listItems)
			{
				if (!string.IsNullOrEmpty(szList))
				{
					szList += Messages.GetString(8992);
				}
				szList += item;
			}
			szMsg = szMsg + Messages.GetString(8995) + szList + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9910) + Environment.MachineName + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9929) + Environment.UserName + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9948) + szMessage;

			return sendTcpMsg(szServerAddress, szMsg);
		}

		/// <summary>
		/// Takes the items already joined into one string, unlike the methods that join a List
		/// themselves. True only on an exact match with the shared reply string.
		/// </summary>
		public static bool IsCommandAccepted(string szProduct, string szUserAlias, int quantity, int solution, string szItems, string nameOfKey, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(10122);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8615) + szUserAlias + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8628) + quantity.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8641) + solution.ToString() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8995) + szItems + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(8673) + nameOfKey;

			return sendTcpMsg(szServerAddress, szMsg) == Messages.GetString(9144);
		}

		/// <summary>
		/// Fire-and-forget: the reply is ignored, but exceptions from sendTcpMsg still reach the
		/// caller.
		/// </summary>
		public static void Notify(string szMessage, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(10171);
			szMsg = szMsg + Messages.GetString(9948) + szMessage;

			sendTcpMsg(szServerAddress, szMsg);
		}

		/// <summary>
		/// Sends only the command string; the reply is discarded and connection failures throw.
		/// </summary>
		public static void Ping(string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(10210);

			sendTcpMsg(szServerAddress, szMsg);
		}

		/// <summary>
		/// Sends the product, a type field and both keys, with the second key last and no trailing
		/// delimiter, and returns the reply text.
		/// </summary>
		public static string FetchSummary(string szProduct, string szType, string szFirstKey, string szSecondKey, string szServerAddress)
		{
			string szMsg = string.Empty;
			szMsg += Messages.GetString(10253);
			szMsg = szMsg + Messages.GetString(8597) + szProduct.ToLower() + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(10312) + szType + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9012) + szFirstKey + Messages.GetString(8612);
			szMsg = szMsg + Messages.GetString(9037) + szSecondKey;

			return sendTcpMsg(szServerAddress, szMsg);
		}

		#endregion
	}
}
