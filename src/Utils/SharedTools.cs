/*
 * Holds process-wide helpers: a session check that renews an expired login stored in the local
 * database, a fixed help-center catalogue expanded into solution details, and a GS1 code parser.
 * LoadHelpCenter must run before HelpSolutionsList is read, because that list stays null until
 * then. The parser accepts both the bracketed readable form and raw strings split by group
 * separators. It fills a DatosCodigoGS1 and returns null only when an exception occurs.
 */
using AlvoTia.DataAccess;
using AlvoTia.Models;
using AlvoTia.Services;
using AlvoTia.Utils.HelpCenterModels;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlvoTia.Utils
{
	public static class SharedTools
	{
		/// <summary>
		/// These are process-wide static strings that start empty, and nothing in this class reads
		/// or writes them.
		/// </summary>
		public static string LastSerialRead = "";
		public static string LastManualSerialLoaded = "";

		/// <summary>
		/// Returns true when no stored session exists or when an expired session could not be
		/// renewed (no alias, user or password to log in again with, or the login failed); returns
		/// false otherwise, including after a successful renewal.
		/// </summary>
		public static async Task<bool> CheckSessionState(LocalDb db)
		{
			var data = db.UtilData.FirstOrDefault();
			if (data != null)
			{
				// Compare returns 0 or more when now is at or past the expiration. For example,
				// with an expiration of 10:00, any time from 10:00 on triggers a renewal, and an
				// earlier time returns false and keeps the session.
				if (DateTime.Compare(DateTime.Now, data.expiration) >= 0)
				{
					var loginService = new LoginService(db);
					// A renewal is tried if any one of alias, user or password is set. If that
					// login yields no token, control falls through to the final return true.
					if (data.alias != null || data.user != null || data.password != null)
					{
						var tokenResult = await loginService.LoginBusiness(data.user, data.password, data.alias, data.userType);
						if (tokenResult != null && tokenResult.token != null)
						{
							var dataToSave = db.UtilData.FirstOrDefault();
							dataToSave.businessId = tokenResult.businessId;
							dataToSave.token = tokenResult.token;
							dataToSave.expiration = tokenResult.expiration;
							dataToSave.userId = tokenResult.userId;
							dataToSave.clientId = tokenResult.clientId;
							dataToSave.depositId = tokenResult.depositId;
							dataToSave.apiVersion = tokenResult.apiVersion;
							dataToSave.empresa = tokenResult.empresa;
							// The old entry is removed and the one carrying the new token,
							// expiration and ids is added.
							db.UtilData.Remove(data);
							db.UtilData.Add(dataToSave);
							return false;
						}
					}
					else
					{
						return true;
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
			return true;
		}

		/// <summary>
		/// A fixed catalogue of five codes, 001 to 005, with their user-facing messages.
		/// </summary>
		public static List<HelpModel> HelpCenterList = new List<HelpModel>
		{
		new HelpModel{ErrorCode="001",ErrorMessage="'No existe ninguna configuracion de codigos de barra disponible para esa serial.'"},
		new HelpModel{ErrorCode="002",ErrorMessage="'El articulo pickeado no se encuentra en el maestro de productos.'"},
		new HelpModel{ErrorCode="003",ErrorMessage="'El codigo ingresado no existe en el maestro de productos.'"},
		new HelpModel{ErrorCode="004", ErrorMessage="'Debe descargar el maestro de productos para comenzar!'"},
		new HelpModel{ErrorCode="005", ErrorMessage="'Debe descargar la configuracion de codigos de barra para comenzar!'"},
		};

		public static List<HelpSolutionDetailModel> HelpSolutionsList;


		/// <summary>
		/// Rebuilds HelpSolutionsList from scratch on each call and adds one detail for each
		/// catalogue entry whose code has a case below. An entry with any other code gets no
		/// detail. Codes 001 and 002 set SolutionCommandResult to an empty string, and the others
		/// leave it null.
		/// </summary>
		public static void LoadHelpCenter()
		{
			HelpSolutionsList = new List<HelpSolutionDetailModel>();
			foreach (var h in HelpCenterList)
			{
				switch (h.ErrorCode)
				{

					case "001":
						HelpSolutionsList.Add(new HelpSolutionDetailModel { ErrorCode = h.ErrorCode, ErrorMessage = h.ErrorMessage, SolutionDetail = "El error se produce cuando la serial que el usuario intenta pickear no es compatible con el sistema por lo cual falla.", SolutionCommandMessage = "Comprobar estado de la serial", SolutionCommandResult = "", WithSolutionCommand = true });
						break;

					case "002":
						HelpSolutionsList.Add(new HelpSolutionDetailModel { ErrorCode = h.ErrorCode, ErrorMessage = h.ErrorMessage, SolutionDetail = "Generalmente este error se produce porque el articulo no fue agregado al maestro de productos desde el sistema.", SolutionCommandMessage = "Comprobar estado del maestro", SolutionCommandResult = "", WithSolutionCommand = true });
						break;

					case "003":
						HelpSolutionsList.Add(new HelpSolutionDetailModel { ErrorCode = h.ErrorCode, ErrorMessage = h.ErrorMessage, SolutionDetail = "Generalmente este error se produce porque el articulo no fue agregado al maestro de productos desde el sistema.", SolutionCommandMessage="Comprobar estado del maestro", WithSolutionCommand=true });
						break;

					case "004":
						HelpSolutionsList.Add(new HelpSolutionDetailModel { ErrorCode = h.ErrorCode, ErrorMessage = h.ErrorMessage, SolutionDetail = "Si este error se produjo aún cuando previamente descargó el maestro de productos probablemente hubo un error de red, puede volver a intentar descargarlo para asegurar su existencia. Si el error persiste no dude en contactar a soporte vìa Mail.", SolutionCommandMessage = "Contactar a soporte", WithSolutionCommand = true });
						break;

					case "005":
						HelpSolutionsList.Add(new HelpSolutionDetailModel { ErrorCode = h.ErrorCode, ErrorMessage = h.ErrorMessage, SolutionDetail = "El maestro de configuraciones de codigos de barra se descarga junto con el maestro de productos siempre, por lo que si previamente descargó el maestro y este error persiste puede volver a intentar descargar el maestro de productos. Si el error persiste no dude en contactar a soporte vía Mail.", SolutionCommandMessage="Contactar a soporte", WithSolutionCommand=true });
						break;
				}
			}
		}

		/// <summary>
		/// Analiza un código QR en formato GS1 y extrae los datos relevantes.
		/// </summary>
		/// <param name="codigo">El código QR en formato GS1.</param>
		/// <returns>Un objeto DatosCodigoGS1 con los datos extraídos.</returns>
		public static DatosCodigoGS1? AnalizarCodigoQrGS1(string codigo)
		{
			string errores = "";
			try
			{
				DatosCodigoGS1 datos = new DatosCodigoGS1();

				// Both parentheses present selects the bracketed form; anything else is parsed as
				// raw data with separators.
				if (codigo.Contains("(") && codigo.Contains(")")) // Como en (01)07796424002265(17)240731(10)e35432(21)345694
				{
					// Dividir el código en partes usando '(' como delimitador
					datos.CodigoFormatoGS1 = codigo;
					// Example: (01)07796424002265(17)240731 splits into 01)07796424002265 and
					// 17)240731. The first two characters are the identifier, and Substring(3)
					// skips the closing bracket. A piece shorter than three characters throws, so
					// the catch returns null.
					string[] partes = codigo.Split(new char[] { '(' }, StringSplitOptions.RemoveEmptyEntries);

					foreach (string parte in partes)
					{
						string tipo = parte.Substring(0, 2);
						string valor = parte.Substring(3);

						switch (tipo)
						{
							case "01":
								datos.Gtin = valor;
								break;
							case "17":
								datos.Vencimiento = valor;
								break;
							case "10":
								datos.Lote = valor;
								break;
							case "21":
								datos.Serie = valor;
								break;
							default:
								// Unknown identifiers only add to errores, which is logged only in
								// the catch block, so the partly filled result is still returned.
								errores += $"Tipo de dato desconocido: {tipo}";
								break;
						}
					}
				}
				else
				{
					// Dividir el código en partes usando <GS> u otros delimitadores
					string[] partesc = codigo.Split(new string[] { "<GS>", ";GS:", "\u001D" }, StringSplitOptions.RemoveEmptyEntries); // \u001D es GS -> Group Separator

					foreach (string parte in partesc)
					{
						if (!String.IsNullOrEmpty(parte))
						{
							string partec = parte;
							// Each pass reads a two-character identifier and consumes its value.
							// 01 takes exactly 14 characters and 17 exactly 6, and the loop then
							// continues on the remainder, while 10, 21 and unknown codes consume
							// the rest of the part. Example: 010779642400226517240731 gives Gtin
							// 07796424002265, then Vencimiento 240731, and leaves nothing.
							while (partec.Length > 0)
							{
								// A single leftover character cannot hold an identifier, so it is
								// reported and the rest of the part is dropped.
								if (partec.Length < 2)
								{
									errores += $"Datos incompletos en parte: {partec}";
									break;
								}
								string tipo = partec.Substring(0, 2);
								string valor = partec.Substring(2);

								switch (tipo)
								{
									case "01":
										if (valor.Length >= 14)
										{
											datos.Gtin = valor.Substring(0, 14); // GTIN tiene 14 caracteres
											partec = valor.Substring(14);
											// Each recognised field is appended in bracketed form,
											// so a raw input of the example plus a separator and
											// 10e35432 adds
											// (01)07796424002265(17)240731(10)e35432.
											datos.CodigoFormatoGS1 += $"(01){datos.Gtin}";
										}
										else
										{
											errores += $"Datos insuficientes para GTIN en parte: {parte}";
											partec = String.Empty;
										}
										break;
									case "17":
										if (valor.Length >= 6)
										{
											datos.Vencimiento = valor.Substring(0, 6); // Vencimiento tiene 6 caracteres
											partec = valor.Substring(6);
											datos.CodigoFormatoGS1 += $"(17){datos.Vencimiento}";
										}
										else
										{
											errores += $"Datos insuficientes para Vencimiento en parte: {parte}";
											partec = String.Empty;
										}
										break;
									case "10":
										// Lot and serial have no fixed length here, so each takes
										// everything up to the next separator.
										datos.Lote = valor;
										partec = String.Empty;
										datos.CodigoFormatoGS1 += $"(10){datos.Lote}";
										break;
									case "21":
										datos.Serie = valor;
										partec = String.Empty;
										datos.CodigoFormatoGS1 += $"(21){datos.Serie}";
										break;
									default:
										errores += $"Tipo de dato desconocido: {tipo}";
										partec = String.Empty;
										break;
								}
							}
						}
					}
				}
				return datos;
			}
			catch (Exception ex)
			{
				errores += $"Error: {ex.Message}";
				MyLogger.logger.Error(ex, $"Error al analizar el código QR GS1: {errores}");
				return null;
			}
		}
	}
}
