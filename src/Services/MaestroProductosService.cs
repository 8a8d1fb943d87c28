/*
 * Downloads the product master list from the API with Newtonsoft.Json. It can store the whole list
 * in the LocalDb or return one page at a time to the caller. Both overloads build the address from
 * data.url or Constants.baseUrl and send data.token as a Bearer header on their own HttpClient.
 * Neither has a try, so network and parse exceptions reach the caller.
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
    public class MaestroProductosService
    {
        /// <summary>
        /// Stores the list straight into db.MaestroProductos; on a failed status that property
        /// keeps its previous value and only the status code is logged.
        /// </summary>
        public static async Task DescargarMaestroProductosAsync(UtilDataModel data, LocalDb db)
        {
            var result = new ObtenerMaestroProductoResponseDTO();

            using var httpClient = new HttpClient();

            var _defaultUrl = data.url;
            var url = "";
            if (!string.IsNullOrEmpty(_defaultUrl))
            {
                url = _defaultUrl + "/maestroproductos/get";
            }
            else
            {
                url = Constants.baseUrl + "/maestroproductos/get";
            }

            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", data.token);

            var response = await httpClient.GetAsync(url.Trim());
            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                db.MaestroProductos = JsonConvert.DeserializeObject<ObtenerMaestroProductoResponseDTO>(responseContent).maestroproductos;
                return;
            }

            result.success = false;
            result.errors = (JsonConvert.DeserializeObject<ErrorDetailModelDTO>(responseContent));

            MyLogger.logger.Error("Error al descargar el maestro de productos, status code: " + response.StatusCode.ToString());
        }

        public static async Task<ObtenerMaestroProductoResponseDTO?> DescargarMaestroProductosAsync(UtilDataModel data, int pageNumber)
        {
            var result = new ObtenerMaestroProductoResponseDTO();

            using var httpClient = new HttpClient();

            // An empty or null data.url picks Constants.baseUrl, the same choice the first
            // overload makes with if/else.
            var _defaultUrl = !string.IsNullOrEmpty(data.url) ? data.url : Constants.baseUrl;

            // pageNumber goes into the path as given, e.g. 3 gives
            // .../maestroproductos/get/page/3; no range is checked here.
            var url = $"{_defaultUrl}/maestroproductos/get/page/{pageNumber}";

            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", data.token);

            var response = await httpClient.GetAsync(url.Trim());
            var responseContent = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                result.maestroproductos = JsonConvert.DeserializeObject<ObtenerMaestroProductoResponseDTO>(responseContent).maestroproductos;
                return result;
            }

            // The caller gets the parsed errors back in the result, while the log line holds only
            // the status code.
            result.success = false;
            result.errors = (JsonConvert.DeserializeObject<ErrorDetailModelDTO>(responseContent));

            MyLogger.logger.Error("Error al descargar el maestro de productos, status code: " + response.StatusCode.ToString());
            return result;
        }
    }
}
