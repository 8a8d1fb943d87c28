/*
 * Checks whether an API base URL answers by requesting its "/test" endpoint, and returns true only
 * for a success status.
 */
using AlvoTia.Utils;
using System;
using System.Threading.Tasks;

namespace AlvoTia.Services
{
    public class UrlService
    {
        public static async Task<bool> TestUrlAsync(string url)
        {

            try
            {

                url += "/test";

                HttpResponseMessage response = await Constants.Client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Any exception, such as an unreachable host, returns false just like a failed
                // status, so callers cannot tell the two apart.
                MyLogger.logger.Error("Error en TestUrlAsync al intentar consumir el endpoint test." + ex.Message + ". " + ex.InnerException?.Message);
                return false;
            }
        }
    }
}
