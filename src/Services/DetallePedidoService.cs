/*
 * Calls the order-detail endpoints of the remote API to fetch one order's lines, post a change of
 * state for one prepared line, and cancel a list of taken lines. Each static method builds its
 * address from data.url and sends data.token as a Bearer header on its own HttpClient. It reads
 * the body as a string before checking the status. Each method gives a parsed DTO on success, a
 * DTO with success set to false and errors read from the body on a failed status, or null when an
 * exception is caught.
 */
using AlvoTia.DTOs;
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Models;
using AlvoTia.Utils;
using OfficeOpenXml;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace AlvoTia.Services
{
    public class DetallePedidoService
    {
        public static async Task<ObtenerDetallePedidoResponseDTO?> DescargarDetallePedidoAsync(int? pedidoID, UtilDataModel data)
        {
            try
            {
                var result = new ObtenerDetallePedidoResponseDTO();

                using var httpClient = new HttpClient();

                var _defaultUrl = data.url;
                var url = "";

                // With no url in data the address stays empty, so the request throws and the catch
                // returns null; this method has no Constants.baseUrl fallback.
                if (!string.IsNullOrEmpty(_defaultUrl))
                {
                    // A null pedidoID leaves the last path segment empty, giving
                    // .../pedido/detalle/.
                    url = _defaultUrl + $"/pedido/detalle/{pedidoID}";
                }

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", data.token);

                var response = await httpClient.GetAsync(url.Trim());
                var responseContent = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    // Default JsonSerializer options are used here, so property names must match
                    // the DTO's casing exactly; only detallePedido is copied into the fresh
                    // result.
                    result.detallePedido = JsonSerializer.Deserialize<ObtenerDetallePedidoResponseDTO>(responseContent).detallePedido;
                    return result;
                }

                result.success = false;
                // The error body is parsed as JSON as well; a non-JSON or empty body throws here
                // and ends in the catch, which returns null instead of this result.
                result.errors = (JsonSerializer.Deserialize<ErrorDetailModelDTO>(responseContent));

                MyLogger.logger.Error($"Se produjo un error al descargar el detalle del pedido {pedidoID}. Status code: {response.StatusCode}. Errors: {result.errors}");

                return result;

            }
            catch (Exception e)
            {
                MyLogger.logger.Error(e, $"Se produjo una excepcion al descargar el detalle del pedido {pedidoID}. Exception: {e.Message}");
                return null;
            }

        }

        public static async Task<ResponseModelDTO?> CambiarEstadoLineaPreparadaAsync(DetallePedidoDTO lineaPreparada, UtilDataModel data, bool skipeado = false, bool isStockOut = false)
        {
            try
            {

                var result = new ResponseModelDTO();

                using var httpClient = new HttpClient();

                var _defaultUrl = data.url;
                var url = "";

                if (!string.IsNullOrEmpty(_defaultUrl))
                {
                    // Suffix 0 is used when neither flag is set, skipeado gives 1 and isStockOut
                    // gives 2; isStockOut is checked last, so with both flags true the route is
                    // .../linea/2.
                    url = _defaultUrl + "/pedido/cambioestado/linea/0";

                    if (skipeado)
                    {
                        url = _defaultUrl + "/pedido/cambioestado/linea/1";
                    }

                    if (isStockOut)
                    {
                        url = _defaultUrl + "/pedido/cambioestado/linea/2";
                    }
                }

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", data.token);

                // The line goes out with the shared Constants._serializerOptions, while the reply
                // is read back with default options.
                var content = new StringContent(JsonSerializer.Serialize(lineaPreparada, Constants._serializerOptions), Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync(url.Trim(), content);
                var responseContent = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    // On success the whole result is replaced by the server's reply, so its
                    // success and errors come from the body; a body of null makes the method
                    // return null.
                    result = (JsonSerializer.Deserialize<ResponseModelDTO>(responseContent));
                    return result;
                }

                // A failed status is not logged in this method; only the caught exception below
                // is.
                result.success = false;
                result.errors = (JsonSerializer.Deserialize<ErrorDetailModelDTO>(responseContent));

                return result;
            }

            catch (Exception e)
            {
                // Only the exception message is logged, without the stack trace, and control falls
                // through to return null.
                MyLogger.logger.Error("Se produjo una excepcion al intentar finalizar el pedido y cambiar el estado de las lineas preparadas en DownloadService. Exception: " + e.Message);
            }
            return null;
        }

        public static async Task<ResponseModelDTO?> CancelarLineasTomadasAsync(List<DetallePedidoDTO> lineasCanceladas, UtilDataModel data)
        {
            try
            {
                var result = new ResponseModelDTO();
                using var httpClient = new HttpClient();

                var _defaultUrl = data.url;
                var url = "";
                if (!string.IsNullOrEmpty(_defaultUrl))
                {
                    // The whole list goes in one POST body as a JSON array; an empty list still
                    // sends [] to the server.
                    url = _defaultUrl + $"/pedido/cancelar/lineas";
                }

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", data.token);

                var content = new StringContent(JsonSerializer.Serialize(lineasCanceladas, Constants._serializerOptions), Encoding.UTF8, "application/json");

                var response = await httpClient.PostAsync(url.Trim(), content);
                var responseContent = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    result = (JsonSerializer.Deserialize<ResponseModelDTO>(responseContent));
                    return result;
                }

                result.success = false;
                result.errors = (JsonSerializer.Deserialize<ErrorDetailModelDTO>(responseContent));
                return result;
            }

            catch (Exception e)
            {
                MyLogger.logger.Error("Se produjo una excepcion al intentar cancelar las lineas tomadas en DownloadService. Exception: " + e.Message);
            }
            return null;
        }
    }
}
