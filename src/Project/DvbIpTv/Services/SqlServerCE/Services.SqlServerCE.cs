/*
 * Stores objects as XML-serialized byte arrays in binary columns of a SQL Server Compact database
 * file, and reads them back. Each overload that takes a file path opens a connection through
 * GetConnection, calls the matching connection overload, then closes the connection. Connection
 * overloads attach the connection only when it is non-null; otherwise the command keeps whatever
 * connection it already has. Save turns each object into bytes through XmlSerialization and turns
 * null into DBNull, and Load reverses that. Load always disposes the command it is given, while
 * Save disposes it unless disposeCommand is false.
 */
namespace Project.DvbIpTv.Services.SqlServerCE
{
	using Project.DvbIpTv.Common.Serialization;
	using System;
	using System.Data;
	using System.Data.SqlServerCe;
	using System.IO;
	
	public class DbServices
	{
		/// <summary>
		/// Receives the object deserialized from the two binary columns (null when both are DBNull)
		/// and the reader still on that row, so the callback can combine the XML data with other
		/// columns.
		/// </summary>
		public delegate TData LoadDataAction<TDbData, TData>(TDbData deserializedData, SqlCeDataReader reader);
		
		/// <summary>
		/// The command passed in is disposed by the connection overload, so it cannot be reused
		/// after this call.
		/// </summary>
		public static T Load<T>(string dbFile, SqlCeCommand loadCommand, string xmlDataColumnName) where T : class
		{
			T result;
			using (SqlCeConnection cn = DbServices.GetConnection(dbFile))
			{
				result = DbServices.Load<T>(cn, loadCommand, xmlDataColumnName);
				cn.Close();
			}
			return result;
		}
		
		/// <summary>
		/// Reads only the first row. A null cn keeps the command's existing connection. The command
		/// is disposed before the method returns, even when no row is found.
		/// </summary>
		public static T Load<T>(SqlCeConnection cn, SqlCeCommand loadCommand, string xmlDataColumnName) where T : class
		{
			byte[] value;
			using (SqlCeCommand cmd = loadCommand)
			{
				if (cn != null)
				{
					loadCommand.Connection = cn;
				}
				using (SqlCeDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleResult | CommandBehavior.SingleRow))
				{
					// GetOrdinal runs before Read, so an unknown column name throws even when no
					// row matches.
					int dataOrdinal = reader.GetOrdinal(xmlDataColumnName);
					// An empty result set means a missing record, which returns null.
					if (!reader.Read())
					{
						return null;
					}
					value = (byte[])reader.GetValue(dataOrdinal);
				}
			}
			// The byte array outlives the reader and the command, so deserialization runs after
			// both are disposed.
			using (MemoryStream mem = new MemoryStream(value))
			{
				return XmlSerialization.Deserialize<T>(mem);
			}
		}
		
		/// <summary>
		/// A row may hold its XML in either of two columns, which the size-based Save overload
		/// fills. The primary column wins when both hold data, and null comes back when both are
		/// DBNull.
		/// </summary>
		public static T LoadData<T>(SqlCeDataReader reader, int dataIndex, int dataAltIdex) where T : class
		{
			if (!reader.IsDBNull(dataIndex))
			{
				byte[] data = reader.GetSqlBinary(dataIndex).Value;
				return XmlSerialization.Deserialize<T>(data);
			}
			if (!reader.IsDBNull(dataAltIdex))
			{
				byte[] data = reader.GetSqlBinary(dataAltIdex).Value;
				return XmlSerialization.Deserialize<T>(data);
			}
			return null;
		}
		
		/// <summary>
		/// The callback runs even when both columns are DBNull, and then it receives a null dbData.
		/// </summary>
		public static TData LoadData<TDbData, TData>(SqlCeDataReader reader, int dataIndex, int dataAltIdex, DbServices.LoadDataAction<TDbData, TData> load) where TDbData : class where TData : class
		{
			TDbData dbData = DbServices.LoadData<TDbData>(reader, dataIndex, dataAltIdex);
			return load(dbData, reader);
		}
		
		public static int Save<T>(string dbFile, SqlCeCommand saveCommand, string xmlDataParameterName, T obj, bool disposeCommand = true) where T : class
		{
			int result;
			using (SqlCeConnection cn = DbServices.GetConnection(dbFile))
			{
				result = DbServices.Save(cn, saveCommand, xmlDataParameterName, obj, disposeCommand);
				cn.Close();
			}
			return result;
		}
		
		/// <summary>
		/// The command is disposed only when disposeCommand is true, so a prepared command can be
		/// reused for several saves on one connection. Returns the affected row count from
		/// ExecuteNonQuery.
		/// </summary>
		public static int Save<T>(SqlCeConnection cn, SqlCeCommand saveCommand, string xmlDataParameterName, T obj, bool disposeCommand = true) where T : class
		{
			byte[] value;
			if (obj != null)
			{
				using (MemoryStream mem = new MemoryStream())
				{
					XmlSerialization.Serialize<T>(mem, obj);
					value = mem.ToArray();
				}
			}
			else
			{
				value = null;
			}
			if (cn != null)
			{
				saveCommand.Connection = cn;
			}
			// The cast to object lets ?? choose DBNull.Value when obj was null, so the column gets
			// a database NULL rather than an empty array.
			saveCommand.Parameters[xmlDataParameterName].Value = (object)value ?? DBNull.Value;
			int result;
			if (disposeCommand)
			{
				using (SqlCeCommand cmd = saveCommand)
				{
					result = cmd.ExecuteNonQuery();
				}
			}
			else
			{
				result = saveCommand.ExecuteNonQuery();
			}
			return result;
		}
		
		/// <summary>
		/// Puts the serialized bytes in the primary parameter when they fit its declared Size, and
		/// in the alternative parameter otherwise.
		/// </summary>
		public static int Save<T>(SqlCeConnection cn, SqlCeCommand saveCommand, string xmlDataParameterName, string xmlDataAlternativeParameterName, T obj, bool disposeCommand = true) where T : class
		{
			byte[] value;
			if (obj != null)
			{
				using (MemoryStream mem = new MemoryStream())
				{
					XmlSerialization.Serialize<T>(mem, obj);
					value = mem.ToArray();
				}
			}
			else
			{
				value = null;
			}
			if (cn != null)
			{
				saveCommand.Connection = cn;
			}
			if (value == null)
			{
				saveCommand.Parameters[xmlDataParameterName].Value = DBNull.Value;
				saveCommand.Parameters[xmlDataAlternativeParameterName].Value = DBNull.Value;
			}
			else
			{
				SqlCeParameter param = saveCommand.Parameters[xmlDataParameterName];
				// For example, with a primary Size of 4000, a 5000-byte payload goes to the
				// alternative and the primary gets DBNull, while exactly 4000 bytes stays in the
				// primary. The unused parameter is always set to DBNull, so at most one column
				// holds data, which matches what LoadData expects.
				if (value.Length <= param.Size)
				{
					param.Value = value;
					saveCommand.Parameters[xmlDataAlternativeParameterName].Value = DBNull.Value;
				}
				else
				{
					param.Value = DBNull.Value;
					saveCommand.Parameters[xmlDataAlternativeParameterName].Value = value;
				}
			}
			int result;
			if (disposeCommand)
			{
				using (SqlCeCommand cmd = saveCommand)
				{
					result = cmd.ExecuteNonQuery();
				}
			}
			else
			{
				result = saveCommand.ExecuteNonQuery();
			}
			return result;
		}
		
		public static int Save<T1, T2>(string dbFile, SqlCeCommand saveCommand, string xmlData1ParameterName, T1 obj1, string xmlData2ParameterName, T2 obj2, bool disposeCommand = true)
			where T1 : class
			where T2 : class
		{
			int result;
			using (SqlCeConnection cn = DbServices.GetConnection(dbFile))
			{
				result = DbServices.Save<T1, T2>(cn, saveCommand, xmlData1ParameterName, obj1, xmlData2ParameterName, obj2, disposeCommand);
				cn.Close();
			}
			return result;
		}
		
		/// <summary>
		/// The two objects are serialized independently. Either one may be null, which gives NULL
		/// in its column while the other is still written.
		/// </summary>
		public static int Save<T1, T2>(SqlCeConnection cn, SqlCeCommand saveCommand, string xmlData1ParameterName, T1 obj1, string xmlData2ParameterName, T2 obj2, bool disposeCommand = true) where T1 : class where T2 : class
		{
			byte[] value;
			byte[] value2;
			if (obj1 != null)
			{
				using (MemoryStream mem = new MemoryStream())
				{
					XmlSerialization.Serialize<T1>(mem, obj1);
					value = mem.ToArray();
				}
			}
			else
			{
				value = null;
			}
			if (obj2 != null)
			{
				using (MemoryStream mem = new MemoryStream())
				{
					XmlSerialization.Serialize<T2>(mem, obj2);
					value2 = mem.ToArray();
				}
			}
			else
			{
				value2 = null;
			}
			if (cn != null)
			{
				saveCommand.Connection = cn;
			}
			saveCommand.Parameters[xmlData1ParameterName].Value = (object)value ?? DBNull.Value;
			saveCommand.Parameters[xmlData2ParameterName].Value = (object)value2 ?? DBNull.Value;
			int result;
			if (disposeCommand)
			{
				using (SqlCeCommand cmd = saveCommand)
				{
					result = cmd.ExecuteNonQuery();
				}
			}
			else
			{
				result = saveCommand.ExecuteNonQuery();
			}
			return result;
		}
		
		/// <summary>
		/// Returns a connection that is already open, and the caller owns it and must dispose it.
		/// The password is fixed here, so every database file opened this way must use it. A failed
		/// Open throws before any connection is returned.
		/// </summary>
		public static SqlCeConnection GetConnection(string dbFile)
		{
			SqlCeConnectionStringBuilder builder = new SqlCeConnectionStringBuilder()
			{
				DataSource = dbFile,
				Password = "<database-password>"
			};
			SqlCeConnection cn = new SqlCeConnection(builder.ConnectionString);
			cn.Open();
			return cn;
		}
		
		public static int Execute(string dbFile, SqlCeCommand cmd)
		{
			int result;
			using (SqlCeConnection cn = DbServices.GetConnection(dbFile))
			{
				result = DbServices.Execute(cn, cmd);
				cn.Close();
			}
			return result;
		}
		
		/// <summary>
		/// Neither Execute overload disposes the command, unlike Load and by default Save.
		/// </summary>
		public static int Execute(SqlCeConnection cn, SqlCeCommand cmd)
		{
			if (cn != null)
			{
				cmd.Connection = cn;
			}
			return cmd.ExecuteNonQuery();
		}
		
		public static SqlCeDataReader ExecuteReader(string dbFile, SqlCeCommand cmd, CommandBehavior options = CommandBehavior.Default)
		{
			SqlCeConnection cn = DbServices.GetConnection(dbFile);
			cmd.Connection = cn;
			// CloseConnection ties the connection opened here to the reader, so the caller must
			// dispose the reader to release it. If the command fails, the connection is released here.
			try
			{
				return cmd.ExecuteReader(CommandBehavior.CloseConnection | options);
			}
			catch
			{
				cn.Dispose();
				throw;
			}
		}
		
		/// <summary>
		/// Without CloseConnection, the caller's connection stays open after the reader is
		/// disposed.
		/// </summary>
		public static SqlCeDataReader ExecuteReader(SqlCeConnection cn, SqlCeCommand cmd, CommandBehavior options = CommandBehavior.Default)
		{
			if (cn != null)
			{
				cmd.Connection = cn;
			}
			return cmd.ExecuteReader(options);
		}
	}
}
