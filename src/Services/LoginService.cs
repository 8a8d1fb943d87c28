/*
 * Logs a user in against the API's /cuenta/login endpoint and returns the parsed token, or null on
 * any failure. LoginBusiness takes the address from the first UtilData row in LocalDb, falling
 * back to Constants.baseUrl. It then posts the trimmed credentials on the shared Constants.Client.
 */
using AlvoTia.DataAccess;
using AlvoTia.Models;
using System.Text;
using System.Text.Json;
using Microsoft.Maui;
using AlvoTia.Utils;
using System.Text.Json.Serialization;
using AlvoTia;


namespace AlvoTia.Services
{
    public class LoginService
    {
        private readonly LocalDb db;

        public LoginService(LocalDb localDb)
        {
            db = localDb;
        }

        public async Task<TokenModel?> LoginBusiness(string username, string Password, string alias, int tipocliente)
        {
            // At least one UtilData row is needed: with none, FirstOrDefault gives null and
            // reading .url throws, outside the try.
            var _defaultUrl = db.UtilData.FirstOrDefault().url;
            string? url;

            if (!string.IsNullOrEmpty(_defaultUrl))
            {
                url = _defaultUrl + "/cuenta/login";
            }
            else
            {
                url = Constants.baseUrl + "/cuenta/login";
            }

            // Name, password and alias are trimmed, so each must be non-null; these Trim calls are
            // also outside the try.
            var content = new StringContent(JsonSerializer.Serialize(new UserLoginModel { alias=alias.Trim(), nombre = username.Trim(), clave = Password.Trim() , tipocliente = tipocliente }, Constants._serializerOptions), Encoding.UTF8, "application/json");

            try
            {
                var response = await Constants.Client.PostAsync(url, content);

                if (response.IsSuccessStatusCode)
                {
                    using (Stream responseStream = await response.Content.ReadAsStreamAsync())
                    {
                        return await JsonSerializer.DeserializeAsync<TokenModel>(responseStream, Constants._serializerOptions);
                    }
                }
                else
                {
                    // A rejected login is neither parsed nor logged, so callers get null for it
                    // just as for a network failure.
                    await response.Content.ReadAsStringAsync();
                    
                    return null;
                }
            }
            catch (Exception ex)
            {                
                MyLogger.logger.Error("Error al intentar consumir la api para iniciar sesión en LoginService." + ex.Message);                
                return null;
            }
        }
    }
}
