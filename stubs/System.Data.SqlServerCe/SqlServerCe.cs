// Stand-in for SQL Server Compact 4.0 (System.Data.SqlServerCe), which no registry here serves and
// whose engine is a Windows-only native DLL. It holds only the members that DbServices, the example
// and the tests call, and hands the work on to SQLite through Microsoft.Data.Sqlite: a database file
// is a SQLite file.
namespace System.Data.SqlServerCe
{
	using Microsoft.Data.Sqlite;
	using System;
	using System.Data;
	using System.Data.SqlTypes;
	
	public class SqlCeConnectionStringBuilder
	{
		public string DataSource { get; set; }
		
		/// <summary>
		/// SQLite here keeps no password: the one set is held and not used.
		/// </summary>
		public string Password { get; set; }
		
		public string ConnectionString
		{
			get
			{
				SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder()
				{
					DataSource = this.DataSource
				};
				return builder.ConnectionString;
			}
		}
	}
	
	public class SqlCeConnection : SqliteConnection
	{
		public SqlCeConnection(string connectionString) : base(connectionString)
		{
		}
	}
	
	public class SqlCeCommand : SqliteCommand
	{
		public SqlCeCommand(string commandText) : base(commandText)
		{
			this.Parameters = new SqlCeParameterCollection(base.Parameters);
		}
		
		public new SqlCeParameterCollection Parameters { get; }
		
		public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
		{
			return new SqlCeDataReader(base.ExecuteReader(behavior));
		}
	}
	
	public class SqlCeParameter : SqliteParameter
	{
	}
	
	public class SqlCeParameterCollection
	{
		private readonly SqliteParameterCollection parameters;
		
		internal SqlCeParameterCollection(SqliteParameterCollection parameters)
		{
			this.parameters = parameters;
		}
		
		public SqlCeParameter this[string parameterName]
		{
			get
			{
				return (SqlCeParameter)this.parameters[parameterName];
			}
		}
		
		/// <summary>
		/// SQLite takes each value's own type, so the declared type is not passed on.
		/// </summary>
		public SqlCeParameter Add(string parameterName, SqlDbType dbType)
		{
			SqlCeParameter parameter = new SqlCeParameter()
			{
				ParameterName = parameterName
			};
			this.parameters.Add(parameter);
			return parameter;
		}
		
		public SqlCeParameter Add(string parameterName, SqlDbType dbType, int size)
		{
			SqlCeParameter parameter = this.Add(parameterName, dbType);
			parameter.Size = size;
			return parameter;
		}
	}
	
	public class SqlCeDataReader : IDisposable
	{
		private readonly SqliteDataReader reader;
		
		internal SqlCeDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}
		
		public bool Read()
		{
			return this.reader.Read();
		}
		
		public int GetOrdinal(string name)
		{
			return this.reader.GetOrdinal(name);
		}
		
		public object GetValue(int ordinal)
		{
			return this.reader.GetValue(ordinal);
		}
		
		public bool IsDBNull(int ordinal)
		{
			return this.reader.IsDBNull(ordinal);
		}
		
		public string GetString(int ordinal)
		{
			return this.reader.GetString(ordinal);
		}
		
		public SqlBinary GetSqlBinary(int ordinal)
		{
			return new SqlBinary(this.reader.GetFieldValue<byte[]>(ordinal));
		}
		
		public void Dispose()
		{
			this.reader.Dispose();
		}
	}
}
