/*
 * Downloads the article locations from the API and replaces the local list with them. The base URL
 * in data gets the locations path added, and the token is sent as a Bearer header on the shared
 * client. On a success status, each received DTO becomes a UbicacionArticuloModel and the whole
 * list goes into db.UbicacionesArticulos. A failed status is logged and shown in an alert, while
 * an exception is only logged; either way db keeps its earlier list.
 */
using AlvoTia.DataAccess;
using AlvoTia.DTOs;
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Models;
using AlvoTia.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace AlvoTia.Services
{
    public class UbicacionesArticulosService
    {
        public static async Task ObtenerUbicacionesArticulosAsync(UtilDataModel data, LocalDb db)
        {


            string url = data.url;
            string finalURL = "";
            if (!String.IsNullOrEmpty(url))
            {
                finalURL = url + "/ubicacionesart/get";
            }


            try
            {
                ObtenerUbicacionesArticulosResponseDTO? ubicacionesDTO = new ObtenerUbicacionesArticulosResponseDTO();

                // The header is set on the client's defaults, so it stays on every later request
                // sent through Constants.Client until something replaces it, including requests
                // from other services.
                Constants.Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", data.token);

                // Peticion API


                HttpResponseMessage response = await Constants.Client.GetAsync(finalURL.Trim());

                string resultContent = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {

                    ubicacionesDTO = JsonConvert.DeserializeObject<ObtenerUbicacionesArticulosResponseDTO>(resultContent);

                    List<UbicacionArticuloModel> ubics = new List<UbicacionArticuloModel>();

                    foreach (UbicacionArticuloDTO item in ubicacionesDTO.ubicacionesarticulos)
                    {
                        // Each ??= turns a missing numeric field into 0 and also writes that 0
                        // back into the DTO item. For example, an item with orden null gives Orden
                        // 0 and leaves item.orden as 0. Fila, Columna and Altura are copied
                        // exactly as received.
                        ubics.Add(new UbicacionArticuloModel
                        {
                            Numero = item.numero,
                            Nombre = item.nombre,
                            Codigo = item.codigo,
                            Orden = (item.orden ??= 0),
                            Capaci = (item.capaci ??= 0),
                            Picking = (item.picking ??= 0),
                            Fila = item.fila,
                            Columna = item.columna,
                            Altura = item.altura,
                            Hilo = (item.hilo ??= 0),
                            Ancho = (item.ancho ??= 0),
                            Alto = (item.alto ??= 0),
                            Fondo = (item.fondo ??= 0),
                            SinCtrl = (item.sinCtrl ??= 0)
                        });
                    }

                    // The list is replaced as a whole, not merged, so any location missing from
                    // this response is dropped from db.
                    db.UbicacionesArticulos = ubics;

                }
                else
                {
                    // The log text depends on whether the token was empty, but the alert below is
                    // shown in both cases.
                    if (String.IsNullOrEmpty(data.token))
                    {
                        MyLogger.logger.Error("Error al intentar consumir la api para obtener las ubicaciones de los articulos en UbicacionesArticulosService. El token fue null" + (response.StatusCode).ToString());
                    }
                    else
                    {
                        MyLogger.logger.Error("Error al intentar consumir la api para obtener las ubicaciones de los articulos en UbicacionesArticulosService." +
                                              "StatusCode: " + response.StatusCode.ToString() + ", " +
                                              "Request Message: " + response.RequestMessage?.ToString() + ", " +
                                              "Content: " + response.Content?.ToString());
                    }
                    await Shell.Current.DisplayAlert(
                           "ERROR",
                           "Se produjo un error al obtener las ubicaciones de los articulos.",
                           "ok");
                }

            }
            catch (Exception ex)
            {
                // Failures from the request, deserialization or mapping end up here and are only
                // logged, with no alert to the user.
                MyLogger.logger.Error(ex, "Se produjo una exepcion al intentar consumir la api para obtener las ubicaciones de los articulos en UbicacionesArticulosService." + ex.Message);
            }
        }
    }
}
