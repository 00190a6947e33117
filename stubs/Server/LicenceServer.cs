// Stand-in for the LicenseSpring licence server: it knows no licence key, so every check, activation and deactivation is refused.
using System.Linq;

namespace EchoServer
{
    public static class LicenceServer
    {
        private static readonly string[] Endpoints = { "check_license", "activate_license", "deactivate_license" };

        public static Reply Handle(string path)
        {
            string endpoint = path.TrimEnd('/');
            endpoint = endpoint.Substring(endpoint.LastIndexOf('/') + 1);
            if (path.StartsWith("/api/v4/") && Endpoints.Contains(endpoint)) return Refuse();
            return Reply.Text(404, "{\"status\":404,\"code\":\"not_found\",\"message\":\"Not found.\"}", "application/json");
        }

        /// <summary>
        /// The answer for an unknown licence key; the web API's CheckLicense and ActivateLicense pass it on.
        /// </summary>
        public static Reply Refuse()
        {
            return Reply.Text(400, "{\"status\":400,\"code\":\"license_not_found\",\"message\":\"License not found.\"}", "application/json");
        }
    }
}
