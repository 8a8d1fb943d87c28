/*
 * Uploads a batch of readings to the API for the current user type and reports the outcome to the
 * user with a Shell alert. PostReadings tags the readings with the user's name and sends them on
 * the shared Constants.Client with data.token as a Bearer header. It returns true only for a
 * success status. Every other outcome is logged, shown in an alert and returned as false.
 */
using AlvoTia.DTOs;
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Models;
using AlvoTia.Utils;
using Microsoft.Maui;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace AlvoTia.Services
{
    public class LecturasService
    {
        public static async Task<bool> PostReadings(SubirLecturasRequestDTO lecturas, UtilDataModel data)
        {
            //asignama el nombre del usuario a las lecturas
            ResponseModelDTO respo = new ResponseModelDTO();
            // This changes the caller's object before sending, so a retry with the same instance
            // appends the name again; observ "abc" with user "u1" becomes "abc-u1", and a null
            // observ becomes "-u1".
            lecturas.observ = lecturas.observ + "-" + data.nombreUsuario;

            var _defaultUrl = data.url;
            var url = "";
            if (!string.IsNullOrEmpty(_defaultUrl))
            {
                url = _defaultUrl + "/lecturas/post/"+data.userType.ToString();
            }

            // The header is set on the shared client, so it stays for every later request made
            // through Constants.Client.
            Constants.Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", data.token);

            // Serialization runs outside the try, so its exceptions reach the caller instead of
            // the alert.
            var content = new StringContent(JsonSerializer.Serialize(lecturas, Constants._serializerOptions), Encoding.UTF8, "application/json");

            try
            {                
                var response = await Constants.Client.PostAsync(url.Trim(), content);

                var responseContent = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    // Only the missing-token case leaves the response body out of the log.
                    if (string.IsNullOrEmpty(data.token))
                    {
                        MyLogger.logger.Error("Error al intentar consumir la api para subir las lecturas en ReadingService. El token fue null" + response.StatusCode.ToString());
                    }
                    else
                    {
                        MyLogger.logger.Error("Error al intentar consumir la api para subir las lecturas en ReadingService." +
                            "\nStatusCode: " + response.StatusCode.ToString() +
                            "\nRequest Message: " + response.RequestMessage?.RequestUri?.ToString() +
                            "\nContent: " + responseContent);
                    }

                    await Shell.Current.DisplayAlert("ERROR", "Se produjo un error al subir las lecturas.", "ok");

                    return false;
                }
            }
            catch (Exception ex) 
            {
                // respo is not returned: its detail is shown in the alert and the caller gets false.
                respo.success = false;
                respo.errors = new ErrorDetailModelDTO
                {
                    detail = ex.Message + ex.InnerException?.Message
                };
                MyLogger.logger.Error(ex, "Se produjo una exepcion al intentar consumir la api para subir las lecturas en ReadingService." + ex.Message);                
                await Shell.Current.DisplayAlert("ERROR", "Se produjo un error al subir las lecturas: " + respo.errors.detail, "ok");
                return false;
            }
        }
    }
}
