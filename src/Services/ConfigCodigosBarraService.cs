/*
 * Downloads the barcode configurations from the API's /codbar/get endpoint with the stored token
 * and keeps them on the local database object. Each call builds its own HttpClient. On success,
 * any configuration with a null espack is set to 0 before the list is assigned to
 * db.ConfiguracionesCodigosBarra. On failure the status code is logged and the stored
 * configurations are left unchanged.
 */
using AlvoTia.DataAccess;
using AlvoTia.DTOs;
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Models;
using AlvoTia.Utils;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace AlvoTia.Services
{
	public class ConfigCodigosBarraService
	{
		/// <summary>
		/// Descarga las configuraciones de los códigos de barras
		/// </summary>
		/// <param name="data"></param>
		/// <param name="db"></param>
		public static async Task DescargarConfigsCodigosBarraAsync(UtilDataModel data, LocalDb db)
		{
			ObtenerConfigCodBarrasResponseDTO result = new ObtenerConfigCodBarrasResponseDTO();

			using HttpClient httpClient = new();
			try
			{
				string url = data.url + "/codbar/get";
				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", data.token);
				var respu = await httpClient.GetAsync(url);
				string content = await respu.Content.ReadAsStringAsync();
				if (respu.IsSuccessStatusCode)
				{
					// A success body that deserializes to null throws here, and because the try
					// block has only a finally, that exception propagates to the caller.
					List<BarCodeConfigModel> configCodigosBarra = JsonConvert.DeserializeObject<ObtenerConfigCodBarrasResponseDTO>(content).ConfigCodigosBarra;
					//Esto está por que el espack no correspondía a unica config
					foreach (var item in configCodigosBarra)
					{
						// A null espack becomes 0, so every stored configuration holds a numeric
						// espack.
						if (item.espack == null)
						{
							item.espack = 0;
						}
					}
					db.ConfiguracionesCodigosBarra = configCodigosBarra; 
					MyLogger.logger.Information("Se descargaron las configuraciones de codigos de barra correctamente.");
				}
				else
				{
					result.success = false;
					result.errors = JsonConvert.DeserializeObject<ErrorDetailModelDTO>(content);
					MyLogger.logger.Error("Error al descargar las configuraciones de codigos de barra, status code: " + respu.StatusCode.ToString());
				}
			}
			finally
			{
				if (httpClient != null)
				{
					httpClient.Dispose();
				}
			}
		}
	}
}
