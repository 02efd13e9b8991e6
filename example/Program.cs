/*
 * Creates a Notes table with a 300-byte VARBINARY column and an IMAGE column, saves three notes
 * through one reused insert command, then prints each row read back and finally loads a single
 * note by column name. The same database file path is passed to every DbServices call, so the
 * table created first is the one later writes and reads use.
 */
namespace Example
{
	using Project.DvbIpTv.Services.SqlServerCE;
	using System;
	using System.Data;
	using System.Data.SqlServerCe;
	
	public class Note
	{
		public string Text { get; set; }
	}
	
	internal static class Program
	{
		/// <summary>
		/// Saves three notes to the new database file named on the command line and prints what it
		/// reads back.
		/// </summary>
		private static void Main(string[] args)
		{
			string dbFile = args[0];
			DbServices.Execute(dbFile, new SqlCeCommand("CREATE TABLE Notes (Data VARBINARY(300), DataAlt IMAGE)"));
			// The second note's 400 characters cannot fit in 300 bytes once serialized, so Save is
			// expected to put it in DataAlt, and the null note is expected to leave both columns
			// null.
			Note[] notes = { new Note() { Text = "fits the main column" }, new Note() { Text = new string('x', 400) }, null };
			using (SqlCeConnection cn = DbServices.GetConnection(dbFile))
			using (SqlCeCommand insert = new SqlCeCommand("INSERT INTO Notes (Data, DataAlt) VALUES (@data, @alt)"))
			{
				insert.Parameters.Add("@data", SqlDbType.VarBinary, 300);
				insert.Parameters.Add("@alt", SqlDbType.Image);
				foreach (Note note in notes)
				{
					DbServices.Save(cn, insert, "@data", "@alt", note, false);
				}
			}
			using (SqlCeDataReader reader = DbServices.ExecuteReader(dbFile, new SqlCeCommand("SELECT Data, DataAlt FROM Notes")))
			{
				while (reader.Read())
				{
					Note note = DbServices.LoadData<Note>(reader, 0, 1);
					Console.WriteLine(note == null ? "null" : note.Text.Length + " chars: " + note.Text);
				}
			}
			// Load picks the column by name and returns the first matching row's object; the
			// filter skips the row whose Data is null.
			Note first = DbServices.Load<Note>(dbFile, new SqlCeCommand("SELECT Data FROM Notes WHERE Data IS NOT NULL"), "Data");
			Console.WriteLine("Load: " + first.Text);
		}
	}
}
