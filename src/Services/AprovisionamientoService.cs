/*
 * Posts a stock provisioning request as JSON to the API's /aprovisionamiento/post endpoint and
 * reports the outcome as a bool. It takes the base URL and bearer token from the supplied
 * UtilDataModel and sends through the shared Constants.Client, so the Authorization header set
 * here stays on that client for later calls. A non-success response is logged, shown to the user
 * in an alert and returns false. An exception is logged and also returns false.
 */
using AlvoTia.DTOs;
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Models;
using AlvoTia.Utils;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace AlvoTia.Services
{
	public static class AprovisionamientoService
	{
		public static async Task<bool> AprovisionarStock(SubirAprovisionamientoRequestDTO aprovisionamiento, UtilDataModel data)
		{
			ResponseModelDTO respo = new ResponseModelDTO();
			string url = data.url;
			string fullUrl = "";
			if (!string.IsNullOrEmpty(url))
			{
				fullUrl = url + "/aprovisionamiento/post";
			}
			Constants.Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", data.token);
			var stringcontent = new StringContent(JsonSerializer.Serialize(aprovisionamiento, Constants._serializerOptions), Encoding.UTF8, "application/json");
			try
			{
				var response = await Constants.Client.PostAsync(fullUrl.Trim(), stringcontent);
				// The body is read before the status check so it can go into the failure log.
				string content = await response.Content.ReadAsStringAsync();
				if (response.IsSuccessStatusCode)
				{
					return true;
				}
				else
				{
					// Only the log text depends on whether a token was present, which separates a
					// missing login from a rejection by the server.
					if (string.IsNullOrEmpty(data.token))
					{
						MyLogger.logger.Error("Error al intentar consumir la api para subir las aprovisiones en AprovisionamientoService. El token fue null" + response.StatusCode.ToString());
					}
					else
					{
						MyLogger.logger.Error("Error al intentar consumir la api para subir las lecturas en ReadingService.StatusCode: " + response.StatusCode.ToString() + ", Request Message: " + response.RequestMessage?.RequestUri?.ToString() + ", Content: " + content);
					}
					await Shell.Current.DisplayAlert("ERROR", "Se produjo un error al subir las lecturas.", "ok");
					return false;
				}
			}
			catch (Exception ex)
			{
				respo.success = false;
				respo.errors = new ErrorDetailModelDTO()
				{
					detail = ex.Message + ex.InnerException?.Message
				};
				MyLogger.logger.Error("Se produjo una exepcion al intentar consumir la api para subir las aprovisiones en AprovisionamientoService." + ex.Message);
				return false;
			}
		}
	}
}
