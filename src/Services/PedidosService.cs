/*
 * Downloads the order headers from the API and posts the finishing of one order, both with
 * Newtonsoft.Json. Each method builds its address from data.url or Constants.baseUrl and sends
 * data.token as a Bearer header on its own HttpClient. On a failed status it returns a DTO with
 * success false and the parsed errors. Caught exceptions are logged with the inner exception's
 * message and turned into null, so null means the call itself could not complete.
 */
using AlvoTia.DTOs;
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Models;
using AlvoTia.Utils;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Text;

namespace AlvoTia.Services
{
    public class PedidosService
    {
        public static async Task<ObtenerCabeceraPedidosResponseDTO?> DescargarPedidosAsync(UtilDataModel data)
        {
            try
            {
                var result = new ObtenerCabeceraPedidosResponseDTO();

                using var httpClient = new HttpClient();                

                var _defaultUrl = data.url;
                var url = "";

                if(!string.IsNullOrEmpty(_defaultUrl))
                {
                    url = _defaultUrl + "/pedido/cabeceras";
                }
                else
                {
                    url = Constants.baseUrl + "/pedido/cabeceras";
                }

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", data.token);

                var response = await httpClient.GetAsync(url.Trim());

                var responseContent = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    // A missing body or pedidos field becomes an empty list, so a successful
                    // result always holds a non-null list.
                    result.pedidos = JsonConvert.DeserializeObject<ObtenerCabeceraPedidosResponseDTO>(responseContent)?.pedidos ?? new List<PedidoModel>();

                    return result;
                }
                else
                {
                    // A non-JSON error body throws here and ends in the catch, returning null
                    // instead of this result; an empty body parses to null.
                    var content = JsonConvert.DeserializeObject<ErrorDetailModelDTO>(responseContent);
                    result.errors = content;
                    result.success = false;

                    // content can be null here, and the log line then ends right after the request
                    // address.
                    MyLogger.logger.Error($"Error al descargar pedidos. StatusCode: {response.StatusCode}, RequestMessage: {response.RequestMessage?.RequestUri}" +
                        $"{content?.ToString()}");
                    
                    return result;
                }

            }
            catch (Exception e)
            {
                MyLogger.logger.Error("Se produjo una excepcion en PedidosService.DownloadPedidosAsync: " + e.Message + e.InnerException?.Message);
                return null;
            }

        }

        public static async Task<ResponseModelDTO?> EnviarPedidoFinalizado(UtilDataModel data, int pedidoid)
        {
            // Created before the try so that the failed-status branch can fill it and the single
            // return at the end can send it.
            var result = new ResponseModelDTO();
            try
            {
                using var httpClient = new HttpClient();              

                var _defaultUrl = data.url;
                var url = "";
                if (!string.IsNullOrEmpty(_defaultUrl))
                {
                    url = _defaultUrl + $"/pedido/cambioestado/cabecera/{pedidoid}";                    
                }
                else
                {
                    url = Constants.baseUrl + $"/pedido/cambioestado/cabecera/{pedidoid}";
                }

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", data.token);

                // The body is only the id as a JSON number, e.g. pedidoid 42 is sent as 42,
                // repeating the id already in the path.
                var content = new StringContent(JsonConvert.SerializeObject(pedidoid), Encoding.UTF8, "application/json");
                
                var response = await httpClient.PostAsync(url.Trim(), content);

                var responseContent = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    // An empty or "null" success body keeps the default result, which says success.
                    result =JsonConvert.DeserializeObject<ResponseModelDTO>(responseContent) ?? result;                    
                }
                else
                {
                    // As in the download, an empty error body leaves errors null while success is
                    // still set to false.
                    var errorContent = JsonConvert.DeserializeObject<ErrorDetailModelDTO>(responseContent);
                    result.errors = errorContent;
                    result.success = false;

                    MyLogger.logger.Error($"Error al finalizar pedido. StatusCode: {response.StatusCode}, RequestMessage: {response.RequestMessage?.RequestUri}" +
                        $"{errorContent?.ToString()}");
                }
            }
            catch (Exception e)
            {
                MyLogger.logger.Error("Se produjo una excepcion en PedidosService.EnviarPedidoFinalizado: " + e.Message + e.InnerException?.Message);
                return null;
            }
            // Both the success branch and the failed-status branch end here.
            return result;
        }
    }
}
