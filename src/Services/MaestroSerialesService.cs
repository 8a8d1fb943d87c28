/*
 * Fetches the serial numbers for one order by posting to /pedido/{id}/seriales on data.url or
 * Constants.baseUrl, with data.token as a Bearer header. A success status returns the parsed list.
 * A failed status returns success false with any errors that could be parsed. Exceptions go to the
 * caller.
 */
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
                else
                {
                    url = Constants.baseUrl + $"/pedido/{pedidoID}/seriales";
                }

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", data.token);

                // The POST carries no body; the order id travels only in the path.
                var response = await httpClient.PostAsync(url, null);
                var responseContent = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    // Parsed with default System.Text.Json options, so names must match the DTO
                    // casing; a body of null makes .seriales throw, and that exception reaches the
                    // caller.
                    result.seriales = (JsonSerializer.Deserialize<ObtenerMaestroSerialesResponseDTO>(responseContent)).seriales;
                    return result;
                }

                result.success = false;
                // An empty or non-JSON error body leaves errors null; the result still says the
                // call failed.
                try
                {
                    result.errors = (JsonSerializer.Deserialize<ErrorDetailModelDTO>(responseContent));
                }
                catch (JsonException)
                {
                }

                MyLogger.logger.Error($"Se produjo un error al descargar el maestro de seriales del pedido {pedidoID}. Status code: {response.StatusCode}. Errors: {result.errors?.detail}");

                return result;

            }
            catch (Exception)
            {
                // The exception is thrown again unchanged, so this method never returns null for a
                // failure.
                throw;
            }

        }
    }
}
