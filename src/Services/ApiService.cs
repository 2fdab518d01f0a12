/*
 * Builds backend API and website URLs from localized resource strings and sends GET requests
 * through one HttpClient that can carry a bearer token. GetApiUrl appends a route and a language
 * parameter chosen by GetApiLang from the current culture. Callers then pass that URL to
 * GetStringAsync or GetAsync. Both methods log failures to the console and rethrow, so callers
 * still receive the exception. Instance creates a shared object lazily on first access.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Globalization;
using System.Threading;
using QuaroVio.Resources;

namespace QuaroVio.Services
{
    public class ApiService
    {
        // Campo statico per mantenere l'istanza singleton
        private static ApiService _instance;

        private readonly HttpClient _httpClient;
        private readonly string _bearerToken;

        // Proprietà per accedere all'istanza
        public static ApiService Instance => _instance ?? (_instance = new ApiService());

        public ApiService()
        {

            if (_httpClient == null)
            {
                _httpClient = new HttpClient();
            }
            _bearerToken = LocalizationResourceManager.GetString("ApiTokenBearer");
            // The Authorization header is added only when the token resource is non-empty;
            // otherwise requests are sent without one.
            if (!string.IsNullOrEmpty(_bearerToken))
            {
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _bearerToken);
            }
        }

        /// <summary>
        /// Example: "summary" under an Italian culture gives ApiURL + "/summary?l=it". The
        /// search-style routes use "lang" instead of "l", "details" gets no query string, and an
        /// unknown route returns the base URL unchanged.
        /// </summary>
        public string GetApiUrl(string nameRoute)
        {
            string ret = LocalizationResourceManager.GetString("ApiURL");
            string apiLang = GetApiLang();
            switch (nameRoute)
            {
                case "summary":
                    ret += "/" + nameRoute + "?l=" + apiLang;
                    break;
                case "details":
                    ret += "/" + nameRoute;
                    break;
                case "markers":
                    ret += "/" + nameRoute + "?l=" + apiLang;
                    break;
                case "search":
                    ret += "/" + nameRoute + "?lang=" + apiLang;
                    break;
                case "discover":
                    ret += "/" + nameRoute + "?l=" + apiLang;
                    break;
                case "compact_search":
                    ret += "/" + nameRoute + "?lang=" + apiLang;
                    break;
                case "semantic_search":
                    // The result limit is read from resources on every call, so changing the
                    // resource changes the URL.
                    string limit = LocalizationResourceManager.GetString("ApiLimiteRicercaSemantica");
                    ret += "/" + nameRoute + "?lang=" + apiLang + "&limit=" + limit;
                    break;
                case "compact_search_media":
                    ret += "/" + nameRoute + "?lang=" + apiLang;
                    break;
                default:
                    break;
            }
            return ret;
        }

        public string GetUrl(string route)
        {
            return LocalizationResourceManager.GetString("SiteURL") + "/" + route;
        }

        public string GetApiLang()
        {
            // Any language other than Italian, such as "fr" or "de", maps to "en".
            string lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            switch (lang)
            {
                case null:
                case "it": return "it";
                default: return "en";
            }
        }

        public async System.Threading.Tasks.Task<string> GetStringAsync(string url, CancellationToken cancellationToken = default)
        {
            try
            {
                // HttpClient.GetStringAsync throws HttpRequestException for a non-success status,
                // and cancellation reaches the generic catch below.
                return await _httpClient.GetStringAsync(url, cancellationToken);
            }
            catch (HttpRequestException ex)
            {
                System.Console.WriteLine($"Errore HTTP in ApiService.GetStringAsync: {ex.Message} - URL: {url}");
                throw;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Errore generico in ApiService.GetStringAsync: {ex.Message} - URL: {url}");
                throw;
            }
        }

        public async System.Threading.Tasks.Task<HttpResponseMessage> GetAsync(string url, CancellationToken cancellationToken = default)
        {
            try
            {
                // Unlike GetStringAsync, this returns the response even for error status codes, so
                // the caller must check IsSuccessStatusCode.
                return await _httpClient.GetAsync(url, cancellationToken);
            }
            catch (System.OperationCanceledException)
            {
                // Cancellation is logged separately from other failures and then rethrown so the
                // caller can see it was cancelled.
                System.Console.WriteLine($"Richiesta cancellata per URL: {url}");
                throw;
            }
            catch (HttpRequestException ex)
            {
                System.Console.WriteLine($"Errore HTTP in ApiService.GetAsync: {ex.Message} - URL: {url}");
                throw;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Errore generico in ApiService.GetAsync: {ex.Message} - URL: {url}");
                throw;
            }
        }
    }
}
