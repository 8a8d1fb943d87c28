/*
 * Process-wide configuration and shared mutable state: database file location and SQLite open
 * flags, the API base address, one HttpClient and several plain static fields. Every member is
 * static or const, so all callers share a single copy and see each other's writes.
 */
using AlvoTia.Interfaces;
using System.Text.Json;
using SQLite;
using AlvoTia.Pages;
using AlvoTia.Models;

namespace AlvoTia.Utils;

public class Constants
{
	const string dbFileName = "dbPicking.db3";
	private static HttpClient _client = new();
	public static JsonSerializerOptions _serializerOptions;

	public static int cantid = 1;
	public static bool isAdded = false;
	public static int PID = -1;
	public static DetallePedidoModel? CurrentSelectedDetalle = new();
	public static string CurrentUbi = "";
	public static bool isSameUbi = false;
	public static PedidoModel ultimoPedido = new(); 


	/// <summary>
	/// Recomputed on every read by joining the app's private data directory with the database file
	/// name.
	/// </summary>
	public static string dbPath =>
	Path.Combine(FileSystem.AppDataDirectory, dbFileName);

	/// <summary>
	/// Returns the same fixed address on every read; callers append their own paths.
	/// </summary>
	public static string baseUrl
	{
		get
		{
			return "https://api.picking.example/api";
		}
	}

	/// <summary>
	/// Assigning this replaces the single shared client for every later reader of the property.
	/// </summary>
	public static HttpClient Client
	{
		get { return _client; }
		set { _client = value; }
	}

	public const SQLiteOpenFlags flags =
		// open the database in read/write mode
		SQLiteOpenFlags.ReadWrite |
		// create the database if it doesn't exist
		SQLiteOpenFlags.Create |
		// enable multi-threaded database access
		SQLiteOpenFlags.SharedCache;
}
