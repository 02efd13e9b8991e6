/*
 * Checks DbServices against a fresh database file for each test, whose Items table holds a short
 * Name, a 200-byte Data column and an IMAGE DataAlt column. The constructor creates the table and
 * Dispose deletes the file. The helpers give a shared insert command and a reader whose column
 * order the tests index by. The tests cover open and closed connection states, row counts, how
 * Save splits objects between main and alternative parameters, and how Load and LoadData read them
 * back.
 */
namespace Project.DvbIpTv.Services.SqlServerCE.Tests
{
	using Project.DvbIpTv.Common.Serialization;
	using System;
	using System.Data;
	using System.Data.SqlServerCe;
	using System.IO;
	using System.Reflection;
	using Xunit;
	
	public class Item
	{
		public string Text { get; set; }
	}
	
	public class DbServicesTests : IDisposable
	{
		/// <summary>
		/// The Guid makes each file name unique, and xUnit builds a new instance for every test, so
		/// no test sees rows left by another.
		/// </summary>
		private readonly string dbFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
		
		public DbServicesTests()
		{
			DbServices.Execute(this.dbFile, new SqlCeCommand("CREATE TABLE Items (Name NVARCHAR(20), Data VARBINARY(200), DataAlt IMAGE)"));
		}
		
		public void Dispose()
		{
			File.Delete(this.dbFile);
		}
		
		private SqlCeCommand Insert()
		{
			// Name is always 'n', which the callback test reads back through column 2; the 200
			// size matches the Data column.
			SqlCeCommand cmd = new SqlCeCommand("INSERT INTO Items (Name, Data, DataAlt) VALUES ('n', @data, @alt)");
			cmd.Parameters.Add("@data", SqlDbType.VarBinary, 200);
			cmd.Parameters.Add("@alt", SqlDbType.Image);
			return cmd;
		}
		
		/// <summary>
		/// Saves a small item, a large one and a null with the main and alternative parameters.
		/// </summary>
		private void SaveThree()
		{
			using (SqlCeConnection cn = DbServices.GetConnection(this.dbFile))
			using (SqlCeCommand cmd = this.Insert())
			{
				foreach (Item item in new Item[] { new Item() { Text = "small" }, new Item() { Text = new string('x', 300) }, null })
				{
					// Save is expected to report one row even when the item is null.
					Assert.Equal(1, DbServices.Save(cn, cmd, "@data", "@alt", item, false));
				}
			}
		}
		
		private SqlCeDataReader Select()
		{
			// Column order is Data 0, DataAlt 1, Name 2, and the tests below rely on these
			// ordinals.
			return DbServices.ExecuteReader(this.dbFile, new SqlCeCommand("SELECT Data, DataAlt, Name FROM Items"));
		}
		
		[Fact]
		public void GetConnectionReturnsOpenConnection()
		{
			using (SqlCeConnection cn = DbServices.GetConnection(this.dbFile))
			{
				Assert.Equal(ConnectionState.Open, cn.State);
			}
		}
		
		[Fact]
		public void ExecuteReturnsRowsTouched()
		{
			Assert.Equal(1, DbServices.Execute(this.dbFile, new SqlCeCommand("INSERT INTO Items (Name) VALUES ('a')")));
			DbServices.Execute(this.dbFile, new SqlCeCommand("INSERT INTO Items (Name) VALUES ('b')"));
			using (SqlCeConnection cn = DbServices.GetConnection(this.dbFile))
			{
				// Two rows exist by now and the UPDATE has no WHERE, so 2 rows are touched.
				Assert.Equal(2, DbServices.Execute(cn, new SqlCeCommand("UPDATE Items SET Name = 'c'")));
			}
		}
		
		[Fact]
		public void ExecuteReaderOnFileClosesConnectionWithReader()
		{
			DbServices.Execute(this.dbFile, new SqlCeCommand("INSERT INTO Items (Name) VALUES ('a')"));
			SqlCeCommand cmd = new SqlCeCommand("SELECT Name FROM Items");
			using (SqlCeDataReader reader = DbServices.ExecuteReader(this.dbFile, cmd))
			{
				Assert.True(reader.Read());
				Assert.Equal("a", reader.GetString(0));
				// The command gets its connection from ExecuteReader, which must stay open while
				// the reader is alive.
				Assert.Equal(ConnectionState.Open, cmd.Connection.State);
			}
			// Disposing the reader must also close the connection opened for the file.
			Assert.Equal(ConnectionState.Closed, cmd.Connection.State);
		}
		
		[Fact]
		public void ExecuteReaderOnConnectionLeavesItOpen()
		{
			using (SqlCeConnection cn = DbServices.GetConnection(this.dbFile))
			{
				using (SqlCeDataReader reader = DbServices.ExecuteReader(cn, new SqlCeCommand("SELECT Name FROM Items")))
				{
					Assert.False(reader.Read());
				}
				Assert.Equal(ConnectionState.Open, cn.State);
			}
		}
		
		[Fact]
		public void SaveStoresXmlAndNullAsDbNullWithReusedCommand()
		{
			SqlCeCommand cmd = new SqlCeCommand("INSERT INTO Items (Data) VALUES (@data)");
			cmd.Parameters.Add("@data", SqlDbType.VarBinary, 200);
			Assert.Equal(1, DbServices.Save(this.dbFile, cmd, "@data", new Item() { Text = "a" }, false));
			// The same command is reused; the cast picks the generic type, and a null item must be
			// stored as DBNull.
			Assert.Equal(1, DbServices.Save(this.dbFile, cmd, "@data", (Item)null));
			using (SqlCeDataReader reader = this.Select())
			{
				Assert.True(reader.Read());
				Assert.Equal("a", XmlSerialization.Deserialize<Item>((byte[])reader.GetValue(0)).Text);
				Assert.True(reader.Read());
				Assert.True(reader.IsDBNull(0));
			}
		}
		
		[Fact]
		public void SaveWithAlternativePutsWhatFitsInMainParameter()
		{
			this.SaveThree();
			using (SqlCeDataReader reader = this.Select())
			{
				// Expected nulls per row: "small" fits, so Data is set and DataAlt null; 300 x's
				// serialize past 200 bytes, so Data is null and DataAlt set; the null item leaves
				// both null.
				foreach (bool[] nulls in new bool[][] { new bool[] { false, true }, new bool[] { true, false }, new bool[] { true, true } })
				{
					Assert.True(reader.Read());
					Assert.Equal(nulls, new bool[] { reader.IsDBNull(0), reader.IsDBNull(1) });
				}
			}
		}
		
		[Fact]
		public void SaveTwoObjectsInOneCommand()
		{
			SqlCeCommand cmd = this.Insert();
			Assert.Equal(1, DbServices.Save(this.dbFile, cmd, "@data", new Item() { Text = "one" }, "@alt", new Item() { Text = "two" }));
			using (SqlCeDataReader reader = this.Select())
			{
				Assert.True(reader.Read());
				Assert.Equal("one", DbServices.LoadData<Item>(reader, 0, 1).Text);
				// With the ordinals swapped, DataAlt is read as the main column, so the second
				// object comes back.
				Assert.Equal("two", DbServices.LoadData<Item>(reader, 1, 0).Text);
			}
		}
		
		[Fact]
		public void LoadReadsObjectFromNamedColumn()
		{
			this.SaveThree();
			// DataAlt is at position 1 here, so this shows Load finds the column by name rather
			// than by position.
			Item item = DbServices.Load<Item>(this.dbFile, new SqlCeCommand("SELECT Name, DataAlt FROM Items WHERE DataAlt IS NOT NULL"), "DataAlt");
			Assert.Equal(new string('x', 300), item.Text);
		}
		
		[Fact]
		public void LoadReturnsNullOnEmptyResultAndThrowsOnNullColumn()
		{
			this.SaveThree();
			// No rows gives null, while a row whose column is NULL throws InvalidCastException.
			Assert.Null(DbServices.Load<Item>(this.dbFile, new SqlCeCommand("SELECT Data FROM Items WHERE 0 = 1"), "Data"));
			Assert.Throws<InvalidCastException>(() => DbServices.Load<Item>(this.dbFile, new SqlCeCommand("SELECT Data FROM Items WHERE Data IS NULL"), "Data"));
		}
		
		[Fact]
		public void LoadDataReadsMainElseAlternativeElseNull()
		{
			this.SaveThree();
			using (SqlCeDataReader reader = this.Select())
			{
				foreach (string text in new string[] { "small", new string('x', 300), null })
				{
					Assert.True(reader.Read());
					// The null-conditional is needed because the third row holds no object in
					// either column.
					Assert.Equal(text, DbServices.LoadData<Item>(reader, 0, 1)?.Text);
				}
			}
		}
		
		[Fact]
		public void LoadDataCallbackGetsObjectAndReaderOnItsRow()
		{
			this.SaveThree();
			using (SqlCeDataReader reader = this.Select())
			{
				Assert.True(reader.Read());
				// The callback sees the reader on the current row, so "small" plus Name 'n' gives
				// "smalln".
				string result = DbServices.LoadData<Item, string>(reader, 0, 1, (item, row) => item.Text + row.GetString(2));
				Assert.Equal("smalln", result);
			}
		}
		
		[Fact]
		public void AssembliesCarrySolutionVersion()
		{
			foreach (Assembly assembly in new Assembly[] { typeof(DbServices).Assembly, typeof(XmlSerialization).Assembly })
			{
				Assert.Equal(new Version(1, 5, 35, 5), assembly.GetName().Version);
				Assert.Equal("1.5.35.5", assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version);
				Assert.Equal("1.5.35.5", assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion);
				Assert.StartsWith("DVB-IPTV", assembly.GetCustomAttribute<AssemblyProductAttribute>().Product);
				Assert.StartsWith("Copyright (C) 2014-2015", assembly.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright);
			}
		}
	}
}
