/*
 * Wraps a local SQLite file through two static connections that every instance and static method
 * shares. The first constructor call opens the synchronous connection, creates or updates every
 * table, vacuums the file and then opens an asynchronous connection to the same file. The static
 * helpers assume a constructor has already run, because Connection is null until then. Device and
 * server settings each live in one row that the getters insert on demand. Save methods insert when
 * Id is 0 and update otherwise, returning the number of affected rows.
 */
using JalmeBex.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalmeBex.Daten
{
	public class SelbevikDatabase
	{
		/// <summary>
		/// Private and used only by the async members; it is a second connection to the same file,
		/// opened after the tables exist.
		/// </summary>
		private static SQLiteAsyncConnection ConnectionAsync { get; set; }

		/// <summary>
		/// Public and settable, so code outside this class can replace the connection every method
		/// here relies on.
		/// </summary>
		public static SQLiteConnection Connection { get; set; }

		public SelbevikDatabase()
		{
			// Later constructions reuse the existing connection but still rerun table creation and
			// vacuum.
			if (Connection == null)
			{
				// The true argument makes sqlite-net store DateTime values as ticks; the async
				// connection passes the same flag so both read dates alike.
				Connection = new SQLiteConnection(DependencyService.Get<IFileHelper>()
						.GetLocalFilePath("SelbevikDB.db3"), true);
			}

			// CreateTable creates missing tables and adds missing columns; an exception here
			// silently skips the remaining tables and the vacuum.
			try
			{
				Connection.CreateTable<StammKellner>();
				Connection.CreateTable<StammServer>();
				Connection.CreateTable<StammTastenHaupt>();
				Connection.CreateTable<StammTasten>();
				Connection.CreateTable<StammSchnellTasten>();
				Connection.CreateTable<StammArtikel>();
				Connection.CreateTable<StammBeilagen>();
				Connection.CreateTable<StammBeilagenGruppe>();
				Connection.CreateTable<StammBewegungsarten>();
				Connection.CreateTable<StammBonInfoArt>();
				Connection.CreateTable<StammGaeste>();
				Connection.CreateTable<StammZimmer>();
				Connection.CreateTable<StammRechnungsDrucker>();
				Connection.CreateTable<StammSortierGruppe>();
				Connection.CreateTable<StammTische>();
				Connection.CreateTable<StammTischPlan>();
				Connection.CreateTable<StammTischPlanRaum>();
				Connection.CreateTable<StammUnbar>();
				Connection.CreateTable<StammVorabArt>();
				Connection.CreateTable<StammHauptTastenImmerOffen>();
				Connection.CreateTable<StammDatenDevice>();
				CompactDatabase();
			}
			catch (Exception)
			{
				// ignored
			}

			// Opened only after the schema work so async queries see the created tables.
			if (ConnectionAsync == null)
			{
				ConnectionAsync = new SQLiteAsyncConnection(DependencyService.Get<IFileHelper>()
					.GetLocalFilePath("SelbevikDB.db3"), true);
			}
		}

		/// <summary>
		/// VACUUM rebuilds the file to reclaim free pages; any error, including a null Connection,
		/// is swallowed.
		/// </summary>
		public static void CompactDatabase()
		{
			try
			{
				Connection.CreateCommand("vacuum").ExecuteNonQuery();
			}
			catch (Exception)
			{
				// ignored
			}
		}

		/// <summary>
		/// Generates the device serial once and stores it, so every later call returns the same
		/// uppercase GUID string.
		/// </summary>
		public static string GetSN_Geraet()
		{
			var items = Connection.Table<StammDatenDevice>().FirstOrDefault();
			if (items == null)
			{
				var daTmp = new StammDatenDevice();
				// The re-read returns the first row, which is the one just inserted, because the
				// table was empty.
				Connection.Insert(daTmp);
				items = Connection.Table<StammDatenDevice>().FirstOrDefault();
			}

			// A null or empty serial counts as missing.
			if (items.SN_Geraet == string.Empty || items.SN_Geraet == null)
			{
				items.SN_Geraet = Guid.NewGuid().ToString().ToUpper();
				// Persisting here keeps the generated GUID stable across calls and restarts.
				SetStammDaten(items);
			}

			return items.SN_Geraet;
		}

		/// <summary>
		/// Same single-row pattern as GetSN_Geraet, without touching the serial.
		/// </summary>
		public static StammDatenDevice GetStammDaten()
		{
			var items = Connection.Table<StammDatenDevice>().FirstOrDefault();
			if (items == null)
			{
				var daTmp = new StammDatenDevice();
				Connection.Insert(daTmp);
				items = Connection.Table<StammDatenDevice>().FirstOrDefault();
			}

			return items;
		}

		/// <summary>
		/// Id 0 marks an unsaved row, so it is inserted; any other Id updates the stored row.
		/// </summary>
		public static int SetStammDaten(StammDatenDevice Daten)
		{
			return Daten.Id != 0 ? Connection.Update(Daten) : Connection.Insert(Daten);
		}

		/// <summary>
		/// Server settings are kept as a single row, created empty on first access.
		/// </summary>
		public static StammServer GetStammDatenServer()
		{
			var items = Connection.Table<StammServer>().FirstOrDefault();
			if (items == null)
			{
				var daTmp = new StammServer();
				Connection.Insert(daTmp);
				items = Connection.Table<StammServer>().FirstOrDefault();
			}

			return items;
		}

		public static async Task<StammServer> GetStammDatenServerAsync()
		{
			var items =  await ConnectionAsync.Table<StammServer>().FirstOrDefaultAsync();
			if (items == null)
			{
				var daTmp = new StammServer();
				// The insert goes through the synchronous connection; the following async read
				// still finds the row because both connections open the same file.
				Connection.Insert(daTmp);
				items = await ConnectionAsync.Table<StammServer>().FirstOrDefaultAsync();
			}

			return items;
		}


		public static int SetStammDatenServer(StammServer Daten)
		{
			return Daten.Id != 0 ? Connection.Update(Daten) : Connection.Insert(Daten);
		}

		public static StammKellner GetStammKellner(int BedienerNummer)
		{
			// Returns null when no waiter has this number, and the first match if numbers repeat.
			return Connection.Table<StammKellner>().Where(i => i.Nummer == BedienerNummer).FirstOrDefault();
		}

		public static List<StammKellner> GetStammKellnerAlle()
		{
			return Connection.Table<StammKellner>().ToList();
		}

		public static int SetStammKellner(StammKellner Daten)
		{
			return Daten.Id != 0 ? Connection.Update(Daten) : Connection.Insert(Daten);
		}

		public static void DelStammKellnerAlle()
		{
			// Query is used only to run the DELETE; its empty result list is discarded.
			Connection.Query<StammKellner>("DELETE FROM [StammKellner]");
		}

		public static List<StammTastenHaupt> GetStammTastenHauptAlle()
		{
			return Connection.Table<StammTastenHaupt>().ToList();
		}

		public static int SetStammTastenHaupt(StammTastenHaupt Daten)
		{
			return Daten.Id != 0 ? Connection.Update(Daten) : Connection.Insert(Daten);
		}

		public static void DelStammTastenHauptAlle()
		{
			Connection.Query<StammTastenHaupt>("DELETE FROM [StammTastenHaupt]");
		}

		public static StammTasten GetStammTasten(int TastenNummer)
		{
			return Connection.Table<StammTasten>().Where(i => i.Nummer == TastenNummer).FirstOrDefault();
		}

		public static List<StammTasten> GetStammTastenAlle()
		{
			return Connection.Table<StammTasten>().ToList();
		}

		public static List<StammSchnellTasten> GetStammSchnellTastenAlle()
		{
			return Connection.Table<StammSchnellTasten>().ToList();
		}

		public static int SetStammTasten(StammTasten Daten)
		{
			return Daten.Id != 0 ? Connection.Update(Daten) : Connection.Insert(Daten);
		}

		public static void DelStammTastenAlle()
		{
			Connection.Query<StammTasten>("DELETE FROM [StammTasten]");
		}

		public static List<StammArtikel> GetStammArtikelAlle()
		{
			return Connection.Table<StammArtikel>().ToList();
		}

		public static StammArtikel GetStammArtikel(int ArtikelNummer)
		{
			return Connection.Table<StammArtikel>().Where(i => i.Nr == ArtikelNummer).FirstOrDefault();
		}

		public static StammVorabArt GetStammVorabArtikel(int ArtikelNummer)
		{
			return Connection.Table<StammVorabArt>().Where(i => i.ArtNr == ArtikelNummer).FirstOrDefault();
		}


		public static StammBonInfoArt GetStammBonInfoArtikel(int ArtikelNummer)
		{
			return Connection.Table<StammBonInfoArt>().Where(i => i.Nr == ArtikelNummer).FirstOrDefault();
		}

		public static StammBeilagenGruppe GetStammBeilagenGruppe(int BeilagenGruppeNummer)
		{
			return Connection.Table<StammBeilagenGruppe>().Where(i => i.Nr == BeilagenGruppeNummer).FirstOrDefault();
		}

		public static List<StammBeilagen> GetBeilagenZuGruppe(int BeilagenGruppe)
		{
			// Sorted by Nr so side dishes appear in a stable order within the group.
			return Connection.Table<StammBeilagen>().Where(i => i.NrGruppe == BeilagenGruppe).OrderBy(i => i.Nr).ToList();
		}

		public static List<StammHauptTastenImmerOffen> GetStammHauptTastenImmerOffenAlle()
		{
			return Connection.Table<StammHauptTastenImmerOffen>().ToList();
		}

		/// <summary>
		/// A missing table number makes FirstOrDefault return null, and the following property
		/// access throws; the catch turns that into a null name, for example GetTischName(999) with
		/// no table 999.
		/// </summary>
		public static string GetTischName(double Nummer)
		{
			try
			{
				return Connection.Table<StammTische>().Where(i => i.Nr == Nummer).FirstOrDefault().Bezeichnung;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static string GetGastName(double Nummer)
		{
			try
			{
				return Connection.Table<StammGaeste>().Where(i => i.Nr == Nummer).FirstOrDefault().Name;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static string GetZimmerName(double Nummer)
		{
			try
			{
				return Connection.Table<StammZimmer>().Where(i => i.Nr == Nummer).FirstOrDefault().Bezeichnung;
			}
			catch (Exception)
			{
				return null;
			}
		}

		#region Async
		/// <summary>
		/// A null argument returns 0 without touching the database; an object that is not a
		/// FelderInAllenTabellen fails the cast and faults the task.
		/// </summary>
		public async Task<int> SetTabelleAsync(object Daten)
		{
			return Daten != null ? ((FelderInAllenTabellen)Daten).Id != 0 ? await ConnectionAsync.UpdateAsync(Daten) : await ConnectionAsync.InsertAsync(Daten) : 0;
		}

		/// <summary>
		/// InsertAllAsync always inserts, whatever each item's Id is.
		/// </summary>
		public async Task<int> SetTabelleAlleAsync(List<object> Daten)
		{
			return Daten != null ? await ConnectionAsync.InsertAllAsync(Daten) : 0;
		}
		#endregion Async

		public static void DeleteAll(string Tabelle)
		{
			// Closing brackets are doubled so the name stays inside the bracketed identifier; a
			// null name becomes an empty identifier.
			Connection.Query<FelderInAllenTabellen>($"DELETE FROM [{Tabelle?.Replace("]", "]]")}]");
		}

		#region Methods
		/// <summary>
		/// An instance method, but it reads through the static connection and returns null when no
		/// row has this Id.
		/// </summary>
		public T GetItem<T>(int id) where T : FelderInAllenTabellen, new()
		{
			return Connection.Table<T>()
			  .Where(i => i.Id == id)
			  .FirstOrDefault();
		}

		public static IEnumerable<T> GetItems<T>() where T : FelderInAllenTabellen, new()
		{
			// The query runs lazily, and again each time the result is enumerated.
			return Connection.Table<T>().Select(i => i);
		}

		/// <summary>
		/// Returns the item's Id, on insert the new one that the library sets on the item.
		/// </summary>
		public int SaveItem<T>(T item) where T : FelderInAllenTabellen
		{
			if (item.Id != 0)
			{
				Connection.Update(item);
				return item.Id;
			}
			Connection.Insert(item);
			return item.Id;
		}

		public void SaveItems<T>(IEnumerable<T> items) where T : FelderInAllenTabellen
		{
			// One transaction for the batch; an exception in the loop rolls it back.
			Connection.BeginTransaction();
			try
			{
				foreach (var item in items)
				{
					SaveItem(item);
				}
				Connection.Commit();
			}
			catch
			{
				Connection.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Deletes by primary key and returns the number of rows removed, 0 when the Id is not
		/// stored.
		/// </summary>
		public int DeleteItem<T>(T item) where T : FelderInAllenTabellen, new()
		{
			return Connection.Delete(item);
		}
		#endregion

		#region Async Methods
		public async Task<T> GetItemAsync<T>(int id) where T : FelderInAllenTabellen, new()
		{
			return await ConnectionAsync.Table<T>()
			  .Where(i => i.Id == id)
			  .FirstOrDefaultAsync();
		}

		public async Task<IEnumerable<T>> GetItemsAsync<T>() where T : FelderInAllenTabellen, new()
		{
			// Unlike GetItems, the rows are loaded into a list before the task completes.
			return await ConnectionAsync.Table<T>().ToListAsync();
		}

		public async Task<int> SaveItemAsync<T>(T item) where T : FelderInAllenTabellen
		{
			if (item.Id != 0)
			{
				await ConnectionAsync.UpdateAsync(item);
				return item.Id;
			}
			await ConnectionAsync.InsertAsync(item);
			return item.Id;
		}

		/// <summary>
		/// The task ends when every item is saved, or with the first error.
		/// </summary>
		public async Task SaveItemsAsync<T>(IEnumerable<T> items) where T : FelderInAllenTabellen
		{
			// Items are saved one at a time with no transaction, so those saved before a failure
			// stay in the database.
			foreach (var item in items)
			{
				await SaveItemAsync(item);
			}
		}

		public async Task<int> DeleteItemAsync<T>(T item) where T : FelderInAllenTabellen, new()
		{
			return await ConnectionAsync.DeleteAsync(item);
		}
		#endregion
	}
}
