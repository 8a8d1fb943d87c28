using AlvoTia.DataAccess;
using AlvoTia.DTOs;
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Models;
using AlvoTia.Utils;
using System.Net.Http.Headers;
using System.Text.Json;

namespace AlvoTia.Services
{
    public class MaestroSerialesService
    {
        /// <summary>
        /// Uses POST with no body. Exceptions are rethrown rather than turned into null.
        /// </summary>
        public static async Task<ObtenerMaestroSerialesResponseDTO?> ObtenerMaestroSerialesAsync(int pedidoID, UtilDataModel data)
        {
            try
            {
                var result = new ObtenerMaestroSerialesResponseDTO(); 

                using var httpClient = new HttpClient();

                var _defaultUrl = data.url;
                var url = "";

                if (!string.IsNullOrEmpty(_defaultUrl))
                {
                    url = _defaultUrl + $"/pedido/{pedidoID}/seriales";
                }

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", data.token);

                var response = await httpClient.PostAsync(url, null);
                var responseContent = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    result.seriales = (JsonSerializer.Deserialize<ObtenerMaestroSerialesResponseDTO>(responseContent)).seriales;
                    return result;
                }

                result.success = false;
                result.errors = (JsonSerializer.Deserialize<ErrorDetailModelDTO>(responseContent));

                // Throws NullReferenceException if the error body deserializes to null; the catch
                // rethrows it.
                MyLogger.logger.Error($"Se produjo un error al descargar el maestro de seriales del pedido {pedidoID}. Status code: {response.StatusCode}. Errors: {result.errors.detail}");

                return result;

            }
            catch (Exception)
            {
                throw;
            }

        }
    }
}
